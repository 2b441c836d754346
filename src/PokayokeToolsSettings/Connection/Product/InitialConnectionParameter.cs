/*
 * Presets a serial framing of 19200 baud, 8 data bits, no parity, one stop bit and no handshake,
 * either on a given port or over an existing parameter.
 */
using PokayokeToolsSettings.Connection.Enum;
using System.IO.Ports;

namespace PokayokeToolsSettings.Connection.Product
{
    /// <summary>
    /// 
    /// </summary>
    public class InitialConnectionParameter : ConnectionParameter
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="comPort"></param>
        public InitialConnectionParameter(string comPort)
        {
            // The implicit base constructor runs first and fills in the defaults. These
            // assignments then replace every field, leaving the Ethernet values empty and zero.
            ConnectionType = ConnectionType.Serial;
            SerialPortName = comPort;
            BaudRate = 19200;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            Handshake = Handshake.None;
            IPAddress = string.Empty;
            PortNumber = 0;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="connectionParamter"></param>
        public InitialConnectionParameter(ConnectionParameter connectionParamter)
        {
            // Keeps the other parameter's type, port name and Ethernet endpoint but replaces its
            // framing with the fixed values, so a port set to another baud rate is switched to
            // 19200.
            ConnectionType = connectionParamter.ConnectionType;
            SerialPortName = connectionParamter.SerialPortName;
            BaudRate = 19200;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            Handshake = Handshake.None;
            IPAddress = connectionParamter.IPAddress;
            PortNumber = connectionParamter.PortNumber;
        }
    }
}
