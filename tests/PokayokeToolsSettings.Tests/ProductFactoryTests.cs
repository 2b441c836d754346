/*
 * Drives ProductFactory.IdentifyConnectedProduct against a scripted receiver on a DummyConnection.
 * It checks the product returned, the order of the questions asked, and that the main window's
 * receive handler is back in place afterwards. Receiver answers each outgoing get command in two
 * chunks, so identification has to reassemble replies. The theories cover both models with and
 * without a channel table, a silent or unknown device rejected after the first question, and the
 * serial-number comparison used by the reconnect check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PokayokeToolsSettings.Connection;
using PokayokeToolsSettings.Connection.Core;
using PokayokeToolsSettings.Connection.Enum;
using PokayokeToolsSettings.Connection.Product;
using PokayokeToolsSettings.Product;
using PokayokeToolsSettings.Product.TW870;
using Valvaria.Product.Command.TW870R;
using Xunit;

namespace PokayokeToolsSettings.Tests
{
    /// <summary>
    /// The Connect button and the reconnect check: ProductFactory asks the receiver on the
    /// connection MainWindow.CreateInitialConnection hands it (opened, initialized, OnReceive
    /// routed to MainWindow).
    /// </summary>
    public class ProductFactoryTests
    {
        /// <summary>
        /// A receiver on the program's DummyConnection: it answers each "@?Name" get command as
        /// "@?Name value\r\n", in two chunks as a serial port may deliver it, and stays silent on
        /// names it has no answer for.
        /// </summary>
        private sealed class Receiver
        {
            /// <summary>
            /// The constructor opens the connection and marks it initialized before identification
            /// runs.
            /// </summary>
            public DummyConnection Connection { get; } = new DummyConnection(new InitialConnectionParameter("COM1") { ConnectionType = ConnectionType.Dummy });
            public List<string> Questions { get; } = new List<string>();
            public List<byte[]> MainWindowReceived { get; } = new List<byte[]>();
            public Action<byte[]> MainWindowHandler { get; }

            public Receiver(Dictionary<string, string> answers)
            {
                Connection.Open();
                Connection.MarkInitialized();
                MainWindowHandler = MainWindowReceived.Add;
                Connection.OnReceive = MainWindowHandler;
                // The scripted device lives in OnSend. The reply is pushed straight into whatever
                // OnReceive is set at that moment, on the sending thread.
                Connection.OnSend = sent =>
                {
                    var text = Encoding.ASCII.GetString(sent);
                    Assert.StartsWith("@?", text);
                    Assert.EndsWith("\r\n", text);
                    // Strips the two-byte "@?" prefix and the two-byte CR LF suffix. For
                    // "@?Version\r\n" (11 characters) that is Substring(2, 7), giving "Version".
                    var name = text.Substring(2, text.Length - 4);
                    Questions.Add(name);
                    if (answers.TryGetValue(name, out var value))
                    {
                        var reply = Encoding.ASCII.GetBytes($"@?{name} {value}\r\n");
                        // Five bytes cut through the "@?Name" part, so every answer must be framed
                        // across two deliveries.
                        Connection.OnReceive(reply.Take(5).ToArray());
                        Connection.OnReceive(reply.Skip(5).ToArray());
                    }
                };
            }

            /// <summary>
            /// Operation mode and maximum count are answered as their enum integers. A null table
            /// leaves ChannelTable out, so that question goes unanswered.
            /// </summary>
            public static Dictionary<string, string> Answers(string model, string serialNo = "018890000A", OperationMode mode = OperationMode.TransmitterSetting, string table = "3,20,40,60")
            {
                var answers = new Dictionary<string, string>
                {
                    ["ModelName"] = model,
                    ["PipeAddress"] = serialNo,
                    ["Version"] = "1.02",
                    ["OperationMode"] = ((int)mode).ToString(),
                    ["MaxTransmissionCount"] = ((int)MaxTransmissionCount.SixtyFour).ToString(),
                };
                if (table != null)
                {
                    answers["ChannelTable"] = table;
                }
                return answers;
            }

            /// <summary>
            /// The MainWindow passed here only receives the factory's debug messages.
            /// </summary>
            public Task<IProduct> Identify() => ProductFactory.IdentifyConnectedProduct(Connection, new MainWindow());
        }

        [Theory]
        [InlineData("TW-870R-EXL", OperationMode.TransmitterSetting, "3,20,40,60", typeof(TW870REXL), ProductType.TW870REXL)]
        [InlineData("TW-870R", OperationMode.Monitor, null, typeof(TW870R), ProductType.TW870R)]
        public async Task AnsweringReceiverIsIdentified(string model, OperationMode mode, string table, Type expectedClass, ProductType expectedType)
        {
            var receiver = new Receiver(Receiver.Answers(model, mode: mode, table: table));

            var product = await receiver.Identify();

            Assert.IsType(expectedClass, product);
            var tw870r = (TW870R)product;
            Assert.Equal(expectedType, product.ProductType);
            Assert.Equal(model, product.ProductTypeString);
            Assert.Equal("018890000A", product.SerialNo);
            Assert.Equal("1.02", product.Version);
            Assert.Equal(mode == OperationMode.TransmitterSetting, tw870r.IsTransmitterSettingMode());
            Assert.Equal(mode == OperationMode.Monitor, tw870r.IsMonitorMode());
            Assert.False(tw870r.IsSoftwareUpdateMode());
            Assert.Equal(MaxTransmissionCount.SixtyFour, tw870r.MaxTransmissionCount);
            // A receiver that gives no table leaves none, and the channel tab says so.
            Assert.Equal(table != null, tw870r.IsExistsChannelTable());
            Assert.Equal(table == null ? new List<int>() : new List<int> { 3, 20, 40, 60 }, tw870r.ChannelTable);
            // ChannelTable is asked even when the receiver gives no answer, and the question order
            // is fixed.
            Assert.Equal(new[] { "ModelName", "PipeAddress", "Version", "OperationMode", "ChannelTable", "MaxTransmissionCount" }, receiver.Questions);
            // MainWindow's handler saw every reply chunk and is the connection's handler again.
            Assert.Equal(table == null ? 10 : 12, receiver.MainWindowReceived.Count);
            Assert.Same(receiver.MainWindowHandler, receiver.Connection.OnReceive);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("TW-800R")]
        public async Task SilentOrUnknownDeviceIsRejectedAfterModelName(string model)
        {
            var receiver = new Receiver(model == null ? new Dictionary<string, string>() : Receiver.Answers(model));

            var product = await receiver.Identify();

            // MainWindow rejects exactly these two types.
            Assert.Contains(product.ProductType, new[] { ProductType.None, ProductType.NotDefined });
            // A missing or unrecognised model ends identification after ModelName, so no further
            // question goes out.
            Assert.Equal(new[] { "ModelName" }, receiver.Questions);
            Assert.Same(receiver.MainWindowHandler, receiver.Connection.OnReceive);
        }

        [Theory]
        [InlineData("018890000A", true)]
        [InlineData("018890000B", false)]
        public async Task ReconnectCheckComparesSerialNo(string secondSerialNo, bool expectedSame)
        {
            var connected = await new Receiver(Receiver.Answers("TW-870R-EXL")).Identify();
            var returned = await new Receiver(Receiver.Answers("TW-870R-EXL", secondSerialNo)).Identify();

            // Both products have the same model and differ only in the PipeAddress answer, so
            // IsSame must follow the serial number.
            Assert.Equal(expectedSame, connected.IsSame(returned));
        }
    }
}
