/*
 * Checks the transports that CoreConnectionFactory builds. An unknown connection type must throw.
 * An Ethernet connection to a loopback listener must refuse to send until MarkInitialized, then
 * carry bytes both ways. A serial connection on a port that does not exist must throw on Open and
 * stay unusable. Each test builds its own connection and shares nothing with the others.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PokayokeToolsSettings.Connection;
using PokayokeToolsSettings.Connection.Enum;
using PokayokeToolsSettings.Connection.Product;
using Xunit;

namespace PokayokeToolsSettings.Tests
{
    /// <summary>
    /// The transports MainWindow.CreateInitialConnection builds from its port choice.
    /// </summary>
    public class ConnectionTests
    {
        [Fact]
        public void CoreFactoryRejectsUnknownType()
        {
            // The cast value is one the factory is expected to have no transport for. ThrowsAny
            // accepts whatever exception type it raises.
            Assert.ThrowsAny<Exception>(() => CoreConnectionFactory.Create(new ConnectionParameter { ConnectionType = (ConnectionType)99 }));
        }

        [Fact]
        public void EthernetCarriesQuestionAndReplyOnlyOnceInitialized()
        {
            // Port 0 lets the OS pick a free port, and the real one is read back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                var connection = CoreConnectionFactory.Create(new ConnectionParameter { ConnectionType = ConnectionType.Ethernet, IPAddress = "127.0.0.1", PortNumber = port });
                var received = new BlockingCollection<byte>();
                // Bytes may arrive on another thread and in any chunking, so they are queued one
                // at a time for the blocking takes below.
                connection.OnReceive = bytes => Array.ForEach(bytes, received.Add);

                Assert.True(connection.Open());
                using var device = listener.AcceptTcpClient();
                var stream = device.GetStream();
                stream.ReadTimeout = 5000;

                // Connected but not initialized: nothing may go out.
                Assert.False(connection.Send(Encoding.ASCII.GetBytes("X")));
                Assert.True(connection.MarkInitialized());
                var question = Encoding.ASCII.GetBytes("@?ModelName\r\n");
                Assert.True(connection.Send(question));
                var heard = new byte[question.Length];
                // Read may return fewer bytes than asked, so it loops until the whole question has
                // arrived. The 5000 ms ReadTimeout turns a stall into an exception instead of a
                // hang.
                for (var read = 0; read < heard.Length;)
                {
                    read += stream.Read(heard, read, heard.Length - read);
                }
                Assert.Equal(question, heard);

                var reply = Encoding.ASCII.GetBytes("@?ModelName TW-870R\r\n");
                stream.Write(reply, 0, reply.Length);
                // Takes one byte per reply byte, waiting up to 5 s each. A timed-out take yields
                // 0, so the equality fails instead of hanging.
                var got = Enumerable.Range(0, reply.Length).Select(_ => received.TryTake(out var b, 5000) ? b : (byte)0).ToArray();
                Assert.Equal(reply, got);

                connection.Close();
                Assert.Equal(ConnectionStatus.Disconnected, connection.Status);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void SerialOnMissingPortStaysDisconnected()
        {
            var connection = CoreConnectionFactory.Create(new InitialConnectionParameter("/dev/ttyPokayokeMissing"));

            Assert.ThrowsAny<Exception>(() => connection.Open());
            Assert.Equal(ConnectionStatus.Disconnected, connection.Status);
            Assert.False(connection.MarkInitialized());
            Assert.False(connection.Send(Encoding.ASCII.GetBytes("@?ModelName\r\n")));
        }
    }
}
