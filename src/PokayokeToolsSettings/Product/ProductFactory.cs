using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PokayokeToolsSettings.Connection.Interface;
using PokayokeToolsSettings.Product.TW870;
using PokayokeToolsSettings.TaskOrder;
using Valvaria.IO;
using Valvaria.Product.Command;
using Valvaria.Product.Command.TW870R;

namespace PokayokeToolsSettings.Product
{
    /// <summary>
    /// 接続先の製品を識別するクラス
    /// </summary>
    public static class ProductFactory
    {
        /// <summary>
        /// 1コマンドあたりの応答待ち時間[ms]
        /// </summary>
        private const int CommandTimeout = 1000;

        /// <summary>
        /// TW-870R-EXLの機種名
        /// </summary>
        private const string TW870REXLModelName = "TW-870R-EXL";

        /// <summary>
        /// TW-870Rの機種名
        /// </summary>
        private const string TW870RModelName = "TW-870R";

        /// <summary>
        /// Get commands shared by every identification; each builds its question and frames its
        /// own reply.
        /// </summary>
        static readonly ModelNameCommand ModelNameGetCommand = new ModelNameCommand();
        static readonly PipeAddressCommand PipeAddressGetCommand = new PipeAddressCommand();
        static readonly VersionCommand VersionGetCommand = new VersionCommand();
        static readonly OperationModeCommand OperationModeGetCommand = new OperationModeCommand();
        static readonly ChannelTableCommand ChannelTableGetCommand = new ChannelTableCommand();
        static readonly MaxTransmissionCountCommand MaxTransmissionCountGetCommand = new MaxTransmissionCountCommand();

        /// <summary>
        /// 接続先に問い合わせて製品を識別する
        /// </summary>
        /// <param name="connection">開かれた接続（受信はMainWindowへ向いている）</param>
        /// <param name="mainWindow">ログ出力先</param>
        /// <returns>
        /// 識別した製品<br/>
        /// 応答が無い場合はProductType.NotDefined、未対応の機種の場合はProductType.Noneの製品
        /// </returns>
        public static Task<IProduct> IdentifyConnectedProduct(IConnection connection, MainWindow mainWindow)
        {
            // Each question blocks until its reply or its timeout, so the exchange runs off the
            // caller's thread: the Connect button awaits this on the UI thread.
            return Task.Run(() => Identify(connection, mainWindow));
        }

        /// <summary>
        /// 機種名、パイプアドレス、バージョン、動作モード、チャンネルテーブル、最大送信回数を順に問い合わせる
        /// </summary>
        /// <param name="connection">開かれた接続</param>
        /// <param name="mainWindow">ログ出力先</param>
        /// <returns>識別した製品</returns>
        private static IProduct Identify(IConnection connection, MainWindow mainWindow)
        {
            // MainWindow's handler keeps receiving every chunk; the reply to the current question
            // is picked out after it, and the handler is put back alone when done.
            Action<byte[]> mainWindowReceiver = connection.OnReceive;
            Func<byte[], bool> evaluation = null;
            connection.OnReceive = (receivedBytes) =>
            {
                mainWindowReceiver?.Invoke(receivedBytes);
                evaluation?.Invoke(receivedBytes);
            };

            try
            {
                var modelName = new ModelNameCommand(ModelNameGetCommand, Ask(ModelNameGetCommand)).ModelName;
                if (modelName == string.Empty)
                {
                    mainWindow.WriteToDebugWindow("IdentifyConnectedProduct: no product answered.");
                    return new ProductBase();
                }
                if (modelName != TW870REXLModelName && modelName != TW870RModelName)
                {
                    mainWindow.WriteToDebugWindow($"IdentifyConnectedProduct: {modelName} is not supported.");
                    return new ProductBase(ProductType.None, modelName, string.Empty, string.Empty);
                }

                // The pipe address is the one identifier the receiver gives, so it serves as the
                // serial number that IsSame compares across a reconnect.
                var serialNo = new PipeAddressCommand(PipeAddressGetCommand, Ask(PipeAddressGetCommand)).PipeAddress;
                var version = new VersionCommand(VersionGetCommand, Ask(VersionGetCommand)).Version;
                var operationMode = new OperationModeCommand(OperationModeGetCommand, Ask(OperationModeGetCommand)).OperationMode;
                var channelTableCommand = new ChannelTableCommand(ChannelTableGetCommand, Ask(ChannelTableGetCommand));
                var channelTable = channelTableCommand.ChannelTable == string.Empty ? new List<int>() : new List<int> { channelTableCommand.Channel1, channelTableCommand.Channel2, channelTableCommand.Channel3, channelTableCommand.Channel4 };
                var maxTransmissionCount = new MaxTransmissionCountCommand(MaxTransmissionCountGetCommand, Ask(MaxTransmissionCountGetCommand)).MaxTransmissionCount;

                IProduct product = modelName == TW870REXLModelName
                    ? new TW870REXL(modelName, serialNo, version, operationMode, maxTransmissionCount, channelTable)
                    : new TW870R(modelName, serialNo, version, operationMode, maxTransmissionCount, channelTable);
                mainWindow.WriteToDebugWindow($"IdentifyConnectedProduct: {product} / {operationMode} / {maxTransmissionCount} / {string.Join(",", channelTable)}");
                return product;
            }
            finally
            {
                connection.OnReceive = mainWindowReceiver;
            }

            // Sends one get command and returns its whole reply frame, or no bytes when none
            // came in time (the command classes then read empty or NotDefined values).
            byte[] Ask(AtCommandBase command)
            {
                // The command is also the reply's frame: "@?Name", a space, the value, CR LF.
                var converter = new StreamConverter(command);
                var task = new CommandTaskOrder(command.GenerateGetCommandBytes(), CommandTimeout, (receivedBytes, taskOrder) =>
                {
                    converter.Write(receivedBytes);
                    var reply = converter.GetList().FirstOrDefault();
                    if (reply is null)
                    {
                        return false;
                    }
                    taskOrder.SetResultValue(reply.Bytes);
                    taskOrder.ResetEvent.Set();
                    return true;
                });

                evaluation = (receivedBytes) => task.CommandEvaluationFunc(receivedBytes, task);
                task.Run((commandBytes, taskOrder) => connection.Send(commandBytes as byte[]));
                evaluation = null;

                mainWindow.WriteToDebugWindow($"IdentifyConnectedProduct: {command} {task.TaskStatus}");
                return task.ResultValue as byte[] ?? new byte[] { };
            }
        }
    }
}
