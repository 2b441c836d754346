/*
 * Holds the settings for one connection, with serial framing and an Ethernet endpoint side by side
 * and ConnectionType choosing which half applies. Values come from the defaults, from a copy of a
 * ConnectionSetting, or from subclasses that preset them. The connection classes read them when
 * built or reopened, and the two string methods render whichever half is active.
 */
using PokayokeToolsSettings.Connection.Enum;
using PokayokeToolsSettings.Setting;
using System.IO.Ports;

namespace PokayokeToolsSettings.Connection
{
    /// <summary>
    /// 
    /// </summary>
    public class ConnectionParameter
    {
        /// <summary>
        /// 
        /// </summary>
        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string SerialPortName { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public int BaudRate { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public int DataBits { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public Parity Parity { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public StopBits StopBits { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public Handshake Handshake { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string IPAddress { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public int PortNumber { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public ConnectionParameter()
        {
            // Starts as Serial with every number zero and every string empty, so a parameter built
            // this way names no port and no endpoint until the caller or a subclass fills the
            // fields in.
            ConnectionType = ConnectionType.Serial;
            this.SerialPortName = string.Empty;
            this.BaudRate = 0;
            this.DataBits = 0;
            this.Parity = Parity.None;
            this.StopBits = StopBits.None;
            this.Handshake = Handshake.None;
            this.IPAddress = string.Empty;
            this.PortNumber = 0;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="setting"></param>
        public ConnectionParameter(ConnectionSetting setting)
        {
            // Copies all nine values field by field from the setting. Nothing is checked here, so
            // whatever the setting holds reaches the connection as it is.
            this.ConnectionType = setting.ConnectionType;
            this.SerialPortName = setting.SerialPortName;
            this.BaudRate = setting.BaudRate;
            this.DataBits = setting.DataBits;
            this.Parity = setting.Parity;
            this.StopBits = setting.StopBits;
            this.Handshake = setting.Handshake;
            this.IPAddress = setting.IPAddress;
            this.PortNumber = setting.PortNumber;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string GetCurrentString()
        {
            // Serial output joins the six framing values with " / ", for example "COM3 / 19200 / 8
            // / None / One / None". Ethernet gives the address, a colon and the port. Any other
            // type, such as Dummy, gives the fixed disabled message.
            if(ConnectionType == ConnectionType.Serial)
            {
                var items = new System.Collections.Generic.List<string>
                {
                    SerialPortName.ToString(),
                    BaudRate.ToString(),
                    DataBits.ToString(),
                    Parity.ToString(),
                    StopBits.ToString(),
                    Handshake.ToString()
                };
                return string.Join(" / ", items);
            }
            else if(ConnectionType == ConnectionType.Ethernet)
            {
                return IPAddress + ":" + PortNumber.ToString();
            }
            return "This conneciton is disabled.";
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Unlike GetCurrentString, only Serial is singled out here. Dummy also falls to the
            // Ethernet form, so with an empty address and port 0 it yields ":0".
            if(this.ConnectionType == ConnectionType.Serial)
            {
                return SerialPortName.ToString();
            }
            else
            {
                return IPAddress + ":" + PortNumber.ToString();
            }
        }
    }
}
