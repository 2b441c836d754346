/*
 * Adapts a Serial object to the connection interface. The constructor and ReOpen copy the port
 * name, baud rate, data bits, parity, stop bits and handshake from the parameter into that object.
 * Open asks it to connect, MarkInitialized promotes Connected to Initialized, and Send writes only
 * once the state is Initialized. OnReceive passes straight through to the Serial object, so
 * incoming data reaches the handler without going through this class, while OnSend is raised here
 * after each successful write.
 */
using Valvaria.Connection;
using PokayokeToolsSettings.Connection.Enum;
using PokayokeToolsSettings.Connection.Interface;
using System;

namespace PokayokeToolsSettings.Connection.Core
{
    /// <summary>
    /// 
    /// </summary>
    public class SerialConnection : IConnection
    {
        /// <summary>
        /// 
        /// </summary>
        private ConnectionStatus connectionStatus;
        /// <summary>
        /// 
        /// </summary>
        private Serial serial;

        /// <summary>
        /// 
        /// </summary>
        public Action<byte[]> OnReceive
        {
            get
            {
                // The handler is stored on the Serial object, which the constructor creates once
                // and ReOpen reuses instead of replacing.
                return serial.OnReceive;
            }
            set
            {
                serial.OnReceive = value;
            }
        }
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
        public SerialConnection(ConnectionParameter parameter)
        {
            // All six framing values are copied from the parameter. The Serial object holds its
            // own copies, so later edits to the parameter do not reach it until ReOpen.
            serial = new Serial();
            serial.PortNameParam = parameter.SerialPortName;
            serial.BaudRateParam = parameter.BaudRate;
            serial.DataBitsParam = parameter.DataBits;
            serial.ParityParam = parameter.Parity;
            serial.StopBitsParam = parameter.StopBits;
            serial.HandshakeParam = parameter.Handshake;

            this.ConnectionParameter = parameter;
            this.connectionStatus = ConnectionStatus.Disconnected;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            // Connecting, Connected and Initialized all count as open and return true without
            // calling SerialConnect again.
            if (connectionStatus != ConnectionStatus.Disconnected)
            {
                return true;
            }
            try
            {
                connectionStatus = ConnectionStatus.Connecting;
                // SerialConnect's result chooses between Connected and Disconnected, and the same
                // result is returned. An exception resets the state to Disconnected and is
                // rethrown.
                bool result = serial.SerialConnect();
                if (result)
                {
                    connectionStatus = ConnectionStatus.Connected;
                }
                else
                {
                    connectionStatus = ConnectionStatus.Disconnected;
                }
                return result;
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
            // Close runs before the new values are copied, so the port is disconnected with its
            // old settings and then opened with the new ones.
            Close();
            this.ConnectionParameter = parameter;

            serial.PortNameParam = parameter.SerialPortName;
            serial.BaudRateParam = parameter.BaudRate;
            serial.DataBitsParam = parameter.DataBits;
            serial.ParityParam = parameter.Parity;
            serial.StopBitsParam = parameter.StopBits;
            serial.HandshakeParam = parameter.Handshake;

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
                // SerialDisconnect is called only from Connected or Initialized. The finally block
                // sets Disconnected on every path, including when SerialDisconnect throws.
                if (connectionStatus == ConnectionStatus.Connected
                    || connectionStatus == ConnectionStatus.Initialized)
                {
                    serial.SerialDisconnect();
                }
                return true;
            }
            catch
            {
                throw;
            }
            finally
            {
                connectionStatus = ConnectionStatus.Disconnected;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Send(byte[] data)
        {
            try
            {
                // Returns false without writing unless MarkInitialized has run after Open. OnSend
                // is raised only once DataSend returns.
                if (connectionStatus == ConnectionStatus.Initialized)
                {
                    serial.DataSend(data);
                    OnSend?.Invoke(data);
                    return true;
                }
                return false;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool MarkInitialized()
        {
            // Returns true when Initialized, already or by promotion from Connected; other states
            // stay unchanged and return false.
            if (connectionStatus == ConnectionStatus.Initialized)
            {
                return true;
            }
            if(connectionStatus == ConnectionStatus.Connected)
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
            // The simple identifier is only the port name as held by the Serial object.
            return serial.PortNameParam.ToString();
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string GetDetailIdentifier()
        {
            // Joins all six values with "/" and no spaces, for example
            // "COM3/115200/8/None/One/None", unlike the " / " used by
            // ConnectionParameter.GetCurrentString.
            var items = new System.Collections.Generic.List<string>
            {
                serial.PortNameParam.ToString(),
                serial.BaudRateParam.ToString(),
                serial.DataBitsParam.ToString(),
                serial.ParityParam.ToString(),
                serial.StopBitsParam.ToString(),
                serial.HandshakeParam.ToString()
            };
            return string.Join("/", items);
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
