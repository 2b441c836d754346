/*
 * Presets a serial link on the given port at 115200 baud, 8 data bits, no parity, one stop bit and
 * no handshake. The Ethernet fields are reset to empty and zero after the base constructor's
 * defaults.
 */
using PokayokeToolsSettings.Connection.Enum;
using System.IO.Ports;

namespace PokayokeToolsSettings.Connection.Product
{
    /// <summary>
    /// 
    /// </summary>
    public class TW870RConnectionParameter : ConnectionParameter
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="comPort"></param>
        public TW870RConnectionParameter(string comPort)
        {
            ConnectionType = ConnectionType.Serial;
            SerialPortName = comPort;
            BaudRate = 115200;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            Handshake = Handshake.None;
            IPAddress = string.Empty;
            PortNumber = 0;
        }
    }
}
