/*
 * Exception type with no message or data, signalling a lost connection.
 */
using System;

namespace PokayokeToolsSettings
{
    public class ConnectionLostException : Exception
    {
        public ConnectionLostException() : base()
        {
        }
    }
}
