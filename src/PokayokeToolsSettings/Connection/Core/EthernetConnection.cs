/*
 * Wraps a TCP client behind the connection interface and keeps its own status next to it. Open
 * connects to the address and port copied from the parameter. MarkInitialized then promotes
 * Connected to Initialized, and only after that does Send pass bytes to the client and echo them
 * to OnSend. Incoming data goes from the client straight to the assigned OnReceive handler,
 * because that property reads and writes the client's own callback.
 */
using PokayokeToolsSettings.Connection.Enum;
using PokayokeToolsSettings.Connection.Interface;
using System;

namespace PokayokeToolsSettings.Connection.Core
{
    /// <summary>
    /// 
    /// </summary>
    public class EthernetConnection : IConnection
    {
        /// <summary>
        /// 
        /// </summary>
        private ConnectionStatus connectionStatus;
        /// <summary>
        /// 
        /// </summary>
        private Valvaria.Connection.TcpClient client;

        /// <summary>
        /// 
        /// </summary>
        public Action<byte[]> OnReceive
        {
            get
            {
                // Reads and writes go to the client created in the constructor. ReOpen reuses that
                // client object instead of replacing it.
                return client.OnReceive;
            }
            set
            {
                client.OnReceive = value;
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
        public string IPAddress { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public int PortNumber { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="connectionParameter"></param>
        public EthernetConnection(ConnectionParameter connectionParameter)
        {
            // The endpoint is copied into the connection's own properties, which Open uses. Later
            // edits to the parameter object have no effect until ReOpen copies them again. The
            // status is not assigned here, so it starts at its enum default, Disconnected.
            this.IPAddress = connectionParameter.IPAddress;
            this.PortNumber = connectionParameter.PortNumber;
            this.ConnectionParameter = connectionParameter;
            client = new Valvaria.Connection.TcpClient(4096);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            // Any state but Disconnected returns true, so a second Open does not connect again.
            if (connectionStatus != ConnectionStatus.Disconnected)
            {
                return true;
            }
            try
            {
                connectionStatus = ConnectionStatus.Connecting;
                // The client's boolean result decides the state: true moves to Connected, and
                // false returns to Disconnected and is passed back to the caller. An exception
                // also resets to Disconnected before it is rethrown.
                bool result = client.Connect(IPAddress, PortNumber, 21000);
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
            // Closing first ends the link to the old endpoint. The new address and port must be
            // copied into the properties before Open, because Open reads those and not the
            // parameter.
            Close();
            this.ConnectionParameter = parameter;

            IPAddress = this.ConnectionParameter.IPAddress;
            PortNumber = this.ConnectionParameter.PortNumber;
            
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
                // The client is closed only from Connected or Initialized, so a connection that
                // was never opened skips it. In every case the state ends at Disconnected, even
                // when client.Close throws.
                if (connectionStatus == ConnectionStatus.Connected
                || connectionStatus == ConnectionStatus.Initialized)
                {
                    client.Close(false);
                }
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
            try
            {
                // Sending works only after MarkInitialized: from Connected it returns false
                // without sending. OnSend fires only after client.Send returns, so a send that
                // throws reaches the caller without the echo.
                if (this.connectionStatus == ConnectionStatus.Initialized)
                {
                    client.Send(data);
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
            // Returns true when Initialized, already or by the call that promotes Connected to
            // Initialized; otherwise false.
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
            // The identifier is the address, a colon and the port, the same form as the
            // parameter's Ethernet text. The detail identifier and ToString reuse it.
            return IPAddress + ":" + PortNumber.ToString();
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
