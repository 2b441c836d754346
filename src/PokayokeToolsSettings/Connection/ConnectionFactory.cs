/*
 * Builds a connection by handing the parameter to CoreConnectionFactory, which picks the concrete
 * class from the parameter's ConnectionType.
 */
using PokayokeToolsSettings.Connection.Core;
using PokayokeToolsSettings.Connection.Interface;
using PokayokeToolsSettings.Product;
using System;

namespace PokayokeToolsSettings.Connection
{
    /// <summary>
    /// 
    /// </summary>
    public static class ConnectionFactory
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="product"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public static IConnection Create(IProduct product, ConnectionParameter parameter)
        {
            // An exception thrown there for an unsupported ConnectionType reaches the caller
            // unchanged.
            return CoreConnectionFactory.Create(parameter);
        }
    }
}
