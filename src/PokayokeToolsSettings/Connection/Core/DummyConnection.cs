/*
 * Stands in for a real link without touching any device. It tracks the same Disconnected,
 * Connecting, Connected and Initialized states as the serial and Ethernet connections, so callers
 * can run the usual Open, MarkInitialized, Send and Close sequence against it. Send only reports
 * the outgoing bytes through OnSend.
 */
using PokayokeToolsSettings.Connection.Enum;
using PokayokeToolsSettings.Connection.Interface;
using System;

namespace PokayokeToolsSettings.Connection.Core
{
    /// <summary>
    /// 
    /// </summary>
    public class DummyConnection : IConnection
    {
        /// <summary>
        /// Set to Disconnected by the constructor; only Open, Close and MarkInitialized change it
        /// afterwards.
        /// </summary>
        private ConnectionStatus connectionStatus;

        /// <summary>
        /// 
        /// </summary>
        public Action<byte[]> OnReceive { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public Action<byte[]> OnSend { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public ConnectionStatus Status
        {
            get
            {
                return connectionStatus;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public ConnectionParameter ConnectionParameter { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameter"></param>
        public DummyConnection(ConnectionParameter parameter)
        {
            this.ConnectionParameter = parameter;
            this.connectionStatus = ConnectionStatus.Disconnected;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            // Any state other than Disconnected, including Connecting, Connected or Initialized,
            // counts as already open and returns true without any change.
            if (connectionStatus != ConnectionStatus.Disconnected)
            {
                return true;
            }
            try
            {
                // Steps through Connecting to Connected in a single call, following the same state
                // order as the real connections.
                connectionStatus = ConnectionStatus.Connecting;
                connectionStatus = ConnectionStatus.Connected;
                return true;
            }
            catch (Exception ex)
            {
                connectionStatus = ConnectionStatus.Disconnected;
                throw;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool ReOpen(ConnectionParameter parameter)
        {
            // Here the parameter is stored before closing, while the serial and Ethernet versions
            // close first. Close does not read it, so the order does not change the result.
            this.ConnectionParameter = parameter;
            Close();
            return Open();
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            try
            {
                // Succeeds from any state, including when the connection is already Disconnected.
                connectionStatus = ConnectionStatus.Disconnected;
                return true;
            }
            catch
            {
                connectionStatus = ConnectionStatus.Disconnected;
                throw;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Send(byte[] data)
        {
            // Reports the bytes to OnSend and returns true whatever the state, so unlike the real
            // connections it does not need Initialized first. With no handler attached, nothing
            // happens.
            OnSend?.Invoke(data);
            return true;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool MarkInitialized()
        {
            // Same rule as the real connections: true when already Initialized and on the promoting
            // call, false when not connected.
            if (connectionStatus == ConnectionStatus.Initialized)
            {
                return true;
            }
            if (connectionStatus == ConnectionStatus.Connected)
            {
                connectionStatus = ConnectionStatus.Initialized;
                return true;
            }
            return false;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string GetSimpleIdentifier()
        {
            // The same fixed text serves as the simple identifier, the detail identifier and
            // ToString.
            return "DUMMY";
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string GetDetailIdentifier()
        {
            return GetSimpleIdentifier();
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return GetDetailIdentifier();
        }
    }

}
