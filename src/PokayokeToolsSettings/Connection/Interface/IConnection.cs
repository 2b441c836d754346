using PokayokeToolsSettings.Connection.Enum;
using System;

namespace PokayokeToolsSettings.Connection.Interface
{
    /// <summary>
    /// 
    /// </summary>
    public interface IConnection
    {
        /// <summary>
        /// 
        /// </summary>
        Action<byte[]> OnReceive { get; set; }
        /// <summary>
        /// 
        /// </summary>
        Action<byte[]> OnSend { get; set; }
        /// <summary>
        /// 
        /// </summary>
        ConnectionStatus Status { get; }
        /// <summary>
        /// 
        /// </summary>
        ConnectionParameter ConnectionParameter { get; }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        bool Open();
        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        bool ReOpen(ConnectionParameter parameter);
        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        bool Send(byte[] data);
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        bool Close();
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        bool MarkInitialized();
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        string GetSimpleIdentifier();
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        string GetDetailIdentifier();
    }
}
