/*
 * Tests the library's TCP client against a TcpListener on a loopback port the OS picks. The alias
 * avoids a clash with System.Net.Sockets.TcpClient. The first test connects, sends a request, gets
 * a reply through OnReceive, and then shuts the socket down from the server side, expecting
 * OnDisconnected with true. The second test frees a port and expects Connect to fail, and Close
 * afterwards to raise OnDisconnected with false.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using ValvariaTcpClient = Valvaria.Connection.TcpClient;

namespace PokayokeToolsSettings.Tests.ValvariaLibrary
{
    /// <summary>
    /// The library's TCP client against a loopback listener standing in for a receiver.
    /// </summary>
    public class TcpClientTests
    {
        /// <summary>
        /// This 5000 ms limit bounds the connect, the accept, the server's receives and every wait
        /// on a callback, so a failure ends the test instead of hanging it.
        /// </summary>
        private const int Wait = 5000;

        [Fact]
        public void SendsAndReceivesThenReportsThePeerClosing()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // OnReceive hands bytes to this collection so the test thread can wait for them
                // with a timeout.
                var received = new BlockingCollection<byte>();
                var disconnected = new TaskCompletionSource<bool>();
                var client = new ValvariaTcpClient
                {
                    OnReceive = bytes => { foreach (var b in bytes) { received.Add(b); } },
                    OnDisconnected = isSystemCall => disconnected.TrySetResult(isSystemCall),
                };
                // Accepting starts before Connect so the incoming connection is picked up.
                var accepted = listener.AcceptSocketAsync();

                Assert.True(client.Connect("127.0.0.1", port, Wait));
                Assert.True(accepted.Wait(Wait));
                using (var server = accepted.Result)
                {
                    server.ReceiveTimeout = Wait;
                    client.Send("@?Version\r\n");
                    var request = new byte[11];
                    // Socket.Receive may return fewer bytes than asked for, so the loop reads
                    // until all 11 bytes of "@?Version\r\n" have arrived.
                    for (var read = 0; read < request.Length;) { read += server.Receive(request, read, request.Length - read, SocketFlags.None); }
                    Assert.Equal("@?Version\r\n", Encoding.ASCII.GetString(request));

                    server.Send(Encoding.ASCII.GetBytes("@?Version 1.02\r\n"));
                    var reply = new StringBuilder();
                    // The reply may come in several OnReceive calls, so bytes are gathered until
                    // all 16 characters of the expected line are in.
                    while (reply.Length < 16 && received.TryTake(out var b, Wait)) { reply.Append((char)b); }
                    Assert.Equal("@?Version 1.02\r\n", reply.ToString());
                    // Shutting down from the server side is the peer-initiated close that should
                    // reach OnDisconnected with true.
                    server.Shutdown(SocketShutdown.Both);
                }

                Assert.True(disconnected.Task.Wait(Wait));
                Assert.True(disconnected.Task.Result);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ConnectToAClosedPortFails()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener frees the port, so nothing accepts the connection.
            listener.Stop();

            bool? disconnected = null;
            var client = new ValvariaTcpClient { OnDisconnected = isSystemCall => disconnected = isSystemCall };
            Assert.False(client.Connect("127.0.0.1", port, Wait));

            client.Close();
            // Assert.False on a bool? fails on null, so this also checks that Close invoked
            // OnDisconnected, with false.
            Assert.False(disconnected);
        }
    }
}
