/*
 * Maps a parameter's ConnectionType to a new Serial, Ethernet or Dummy connection, each built from
 * that same parameter. Every call returns a fresh object.
 */
using PokayokeToolsSettings.Connection.Core;
using PokayokeToolsSettings.Connection.Enum;
using PokayokeToolsSettings.Connection.Interface;
using System;

namespace PokayokeToolsSettings.Connection
{
    /// <summary>
    /// 
    /// </summary>
    public static class CoreConnectionFactory
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public static IConnection Create(ConnectionParameter parameter)
        {
            switch (parameter.ConnectionType)
            {
                case ConnectionType.Serial:
                    return new SerialConnection(parameter);
                case ConnectionType.Ethernet:
                    return new EthernetConnection(parameter);
                case ConnectionType.Dummy:
                    return new DummyConnection(parameter);
                default:
                    break;
            }
            // Reached only by a ConnectionType outside the three named values, for example one
            // cast from an integer. It throws a plain Exception with no message.
            throw new Exception();
        }
    }

}
