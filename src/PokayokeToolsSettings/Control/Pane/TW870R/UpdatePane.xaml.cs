/*
 * Runs the firmware update page for a connected TW870R receiver. Choosing an .hrom file parses it
 * with a key read from an embedded resource and checks it against the device: the product type
 * must match and the file's version must be higher. The update button sends the "slave" ROM to
 * targets 3, 2 and 1 and the "master" ROM to target 0. For each target it sends a select command,
 * then a start command, 128-byte write commands and an end command that must echo the right CRC.
 * Device events set flags that the update loop polls to stop early on a lost connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Valvaria.IO;
using PokayokeToolsSettings.TaskOrder;
using Valvaria.Product;


using PokayokeToolsSettings.Lib;
using PokayokeToolsSettings.Lib.Product.FirmwareUpdate;
using System.IO;
using Valvaria.Product.Command;
using Valvaria.Product.Command.TW870R.Update;
using Newtonsoft.Json.Linq;
using WPFLocalizeExtension.Extensions;

using PokayokeToolsSettings.Product.TW870;

namespace PokayokeToolsSettings.Control.Pane.TW870R
{
    /// <summary>
    /// UpdatePane.xaml の相互作用ロジック
    /// </summary>
    public partial class UpdatePane : PaneBase
    {
        /// <summary>
        /// Milliseconds added to each order's own timeout while waiting for it to finish, so a
        /// reply that arrives right at the timeout is still seen.
        /// </summary>
        public const int TaskWaitingOffset = 500;
        /// <summary>
        /// Number of attempts, not extra retries, for each select and each write pass: the loops
        /// test retryCount++ &lt; 3, so they run at most three times.
        /// </summary>
        private const int MaxCommandRetryCount = 3;
        /// <summary>
        /// Largest number of ROM bytes carried by one 0x20 write command.
        /// </summary>
        private const int MaxPayloadLength = 128;

        /// <summary>
        /// Localized title read from the "T_FirmwareUpdate" resource key.
        /// </summary>
        public override string MenuTitle
        {
            get
            {
                return WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("T_FirmwareUpdate");
            }
        }

        /// <summary>
        /// Shared by every pane instance; it computes the CRC the device must report back after the
        /// end command.
        /// </summary>
        private static Crc16ccitt CrcCalculator = new Crc16ccitt();
        /// <summary>
        /// Set by EventOccurred on a temporary disconnect and polled by the update loop and by each
        /// order's wait, which both stop as soon as it turns true.
        /// </summary>
        private bool productTemporaryDisconnectDetected;
        /// <summary>
        /// Set on reconnect; the lost-connection handler waits on it to decide how to tell the
        /// user.
        /// </summary>
        private bool productReconnectDetected;
        private bool productDisconnectDetected;
        /// <summary>
        /// Bound as DataContext; holds the file details, compatibility result and modal state shown
        /// by the page.
        /// </summary>
        private UpdatePaneViewModel viewModel;
        /// <summary>
        /// Key text passed to UpdateUtil.ParseToRomContainer when a firmware file is opened.
        /// </summary>
        private string romPassword;
        /// <summary>
        /// Parsed firmware file; null until a file parses, and cleared again by every Refresh.
        /// </summary>
        private RomContainer container;

        public UpdatePane(MainWindow mw) : base(mw)
        {
            this.InitializeComponent();

            viewModel = new UpdatePaneViewModel(mainWindow.ViewModel);
            DataContext = viewModel;
            // The key is loaded once per pane here, so later file selections do not read the
            // resource again.
            romPassword = Util.GetEmbeddedResourceStringByName(Constants.CoreKeyFile);
            productTemporaryDisconnectDetected = false;

            // Refresh also calls LanguageChanged, so the localized strings are filled in before
            // the pane is first shown.
            Refresh();
        }

        public override void Refresh()
        {
            // Clears the loaded file and every check result, so a refresh always requires the user
            // to pick the file again.
            viewModel.ReloadFromMain();
            viewModel.ModalIsVisible = true;
            this.container = null;
            viewModel.FirmwareFilepath = string.Empty;
            viewModel.FirmwareProductType = string.Empty;
            viewModel.FirmwareVersion = string.Empty;
            viewModel.ProductTypeIsCompatible = false;
            viewModel.VersionIsCompatible = false;
            viewModel.CompatibleCheckResultString = string.Empty;
            viewModel.IsUpdating = false;

            var dev = mainWindow.ViewModel.ConnectedProduct as Product.TW870.TW870R;
            // The blocking modal stays up unless the device is a TW870R already in software update
            // mode; any other product or mode keeps the page disabled.
            if (dev != null && dev.IsSoftwareUpdateMode())
            {
                viewModel.ModalIsVisible = false;
            }
            LanguageChanged();
        }

        public override void EventOccurred(ApplicationEvent ev)
        {
            switch (ev.Code)
            {
                // A language change runs a full Refresh, so it also drops any firmware file that
                // was already selected.
                case EventCode.LanguageChanged:
                    Refresh();
                    break;
                case EventCode.ProductTemporaryDisconnected:
                    // Only recorded here; the update loop reads this flag and aborts with
                    // ConnectionLostException.
                    productTemporaryDisconnectDetected = true;
                    break;
                case EventCode.ProductReconnected:
                    productReconnectDetected = true;
                    // The modal is raised first and lowered only if the device came back in update
                    // mode, just as Refresh decides it.
                    viewModel.ModalIsVisible = true;
                    LanguageChanged();
                    var dev = mainWindow.ViewModel.ConnectedProduct as Product.TW870.TW870R;
                    if (dev != null && dev.IsSoftwareUpdateMode())
                    {
                        viewModel.ModalIsVisible = false;
                        // After a reconnect in update mode, the already loaded file is checked
                        // again against the device as it now reports itself. A version that does
                        // not parse is shown as a corrupted file, as when the file is selected.
                        try
                        {
                            SetCompatibleCheckResultToViewModel(container, viewModel.MainViewModel.ConnectedProduct, viewModel);
                        }
                        catch (Exception)
                        {
                            viewModel.ProductTypeIsCompatible = false;
                            viewModel.VersionIsCompatible = false;
                            viewModel.CompatibleCheckResultString = WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_FirmwareFileCorrupted");
                        }
                    }
                    break;
                case EventCode.ProductDisconnected:
                    productDisconnectDetected = true;
                    break;
                default:
                    break;
            }
        }

        public override void LanguageChanged()
        {
            // Both strings embed the connected product's type name, so they must be rebuilt
            // whenever the language or device changes.
            viewModel.ExplanationString = string.Format(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_FirmwareUpdate"), viewModel.MainViewModel.ConnectedProduct.ProductTypeString);
            viewModel.ModalMessage = string.Format(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_OperationModeIsNotCompatible"), viewModel.MainViewModel.ConnectedProduct.ProductTypeString, WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("ReceiverSoftwareUpdateMode"));
        }

        /// <summary>
        /// Shows this pane only when the connected product is a TW870R, which is also what the
        /// casts in Refresh and UpdateButtonClicked rely on.
        /// </summary>
        public override bool CanVisible(Product.IProduct product)
        {
            return product is Product.TW870.TW870R;
        }


        /// <summary>
        /// Exact, case-sensitive string match between the product name stored in the file and the
        /// device's type string.
        /// </summary>
        private bool IsCompatibleProductType(RomContainer romContainer, Product.IProduct product)
        {
            return romContainer.Product == product.ProductTypeString;
        }

        /// <summary>
        /// Both version strings are parsed as doubles and a plain Exception is thrown if either
        /// fails; callers catch it and report a corrupted file. The file version must be strictly
        /// higher, e.g. device "1.05" against file "1.10" gives 1.05 &lt; 1.1 and passes, while
        /// equal versions fail.
        /// </summary>
        private bool IsCompatibleVersion(RomContainer romContainer, Product.IProduct product)
        {
            double firmewareVersionInFile = 0;
            if (!double.TryParse(container.Version, out firmewareVersionInFile))
            {
                throw new Exception();
            }

            double productVersion = 0;
            if (!double.TryParse(this.viewModel.MainViewModel.ConnectedProduct.Version, out productVersion))
            {
                throw new Exception();
            }

            return productVersion < firmewareVersionInFile;
        }

        /// <summary>
        /// Does nothing if any argument is null, which keeps the previous display when no file has
        /// been loaded yet.
        /// </summary>
        private void SetCompatibleCheckResultToViewModel(RomContainer romContainer, Product.IProduct product, UpdatePaneViewModel vm)
        {
            if (romContainer == null || product == null || vm == null)
            {
                return;
            }

            // Results are cleared before checking, so if IsCompatibleVersion throws, both flags
            // are left false for the caller's catch.
            viewModel.FirmwareProductType = string.Empty;
            viewModel.FirmwareVersion = string.Empty;
            viewModel.ProductTypeIsCompatible = false;
            viewModel.VersionIsCompatible = false;

            // A debug flag skips the version comparison so that equal or older firmware can be
            // written; the product type check still runs.
            if (vm.MainViewModel.IsDebugFlagEnabled(DebugFlags.DebugIgnoreVersionCompatible))
            {
                vm.VersionIsCompatible = true;
            }
            else
            {
                vm.VersionIsCompatible = IsCompatibleVersion(romContainer, product);
            }

            vm.ProductTypeIsCompatible = IsCompatibleProductType(romContainer, product);

            vm.FirmwareProductType = romContainer.Product;
            vm.FirmwareVersion = romContainer.Version;

            // A product type mismatch takes priority over an old version, so at most one message
            // is shown, and an empty string means the file can be used.
            if (!vm.ProductTypeIsCompatible)
            {
                vm.CompatibleCheckResultString = string.Format(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_FirmwareFileIsNotCompatible"), product.ProductTypeString);
            }
            else
            {
                if (!viewModel.VersionIsCompatible)
                {
                    vm.CompatibleCheckResultString = WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_FirmwareFileIsOld");
                }
                else
                {
                    vm.CompatibleCheckResultString = string.Empty;
                }
            }
        }

        private void SelectFirmwareButtonClicked(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            // Only .hrom files are offered in the dialog; any other content still fails in the
            // parser and is shown as corrupted.
            openFileDialog.Filter = "hrom|*.hrom";
            openFileDialog.FilterIndex = 1;

            if (openFileDialog.ShowDialog() == true)
            {
                var selectedPath = openFileDialog.FileName;

                try
                {
                    viewModel.FirmwareProductType = string.Empty;
                    viewModel.FirmwareVersion = string.Empty;
                    viewModel.ProductTypeIsCompatible = false;
                    viewModel.VersionIsCompatible = false;

                    // Read-only access with FileShare.Read lets another program keep the file open
                    // while it is parsed.
                    using (var fs = new FileStream(selectedPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        this.container = UpdateUtil.ParseToRomContainer(fs, romPassword);
                    }

                    SetCompatibleCheckResultToViewModel(container, viewModel.MainViewModel.ConnectedProduct, viewModel);
                }
                catch (Exception)
                {
                    viewModel.ProductTypeIsCompatible = false;
                    viewModel.VersionIsCompatible = false;
                    viewModel.CompatibleCheckResultString = WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_FirmwareFileCorrupted");
                }
            }
        }

        private async void UpdateButtonClicked(object sender, RoutedEventArgs e)
        {
            // The name is read once before the update, so the messages shown afterwards still have
            // it even if the connection changes during the update.
            string productName = viewModel.MainViewModel.ConnectedProduct.ProductTypeString;

            if (!(sender is Button))
            {
                return;
            }

            string exceptionMessage = string.Empty;

            //確認
            if (this.container == null)
            {
                MessageBox.Show(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_FirmwareIsNotLoaded"), WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("Error"));
                return;
            }

            // CanUpdate belongs to the view model; when it is false, the last compatibility
            // message is shown as the reason.
            if (!viewModel.CanUpdate)
            {
                MessageBox.Show(viewModel.CompatibleCheckResultString, WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("Error"));
                return;
            }

            // Cleared before the confirmation dialog, so a disconnect or reconnect that happens
            // while the dialog is open is caught just below and the update is skipped.
            productTemporaryDisconnectDetected = false;
            productReconnectDetected = false;

            if (
                MessageBox.Show(
                    string.Format(
                        WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_FirmwareUpdateConfirm"),
                        viewModel.MainViewModel.ConnectedProduct.ProductTypeString,
                        viewModel.FirmwareVersion
                        ),
                    WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("Confirm"),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Asterisk) != MessageBoxResult.Yes)
            {
                return;
            }

            // The device changed state while the user was answering, so the update stops quietly
            // with only a debug log entry.
            if (productTemporaryDisconnectDetected || productReconnectDetected)
            {
                mainWindow.WriteToDebugWindow(string.Format("ProductStatusChanged: {0} / {1}", productTemporaryDisconnectDetected, productReconnectDetected));
                return;
            }

            var start = DateTime.Now;
            mainWindow.WriteToDebugWindow("**********************************************");
            mainWindow.WriteToDebugWindow("SoftwareUpdateStart!!");

            // Shows the main window's in-progress modal; the finally block moves ProcessType to
            // Waiting or ErrorStopped once the update ends.
            viewModel.MainViewModel.ProcessType = ProcessType.WaitingResponseWhileSetting;
            viewModel.MainViewModel.ModalMessage = string.Format(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_UpdateInProgress"), viewModel.MainViewModel.ConnectedProduct.ProductTypeString);
            viewModel.MainViewModel.ProgressRate = 0;

            bool succeeded = false;

            //実更新
            List<CommandTaskOrder> slaveWriteOrders;
            List<CommandTaskOrder> masterWriteOrders;
            // The file must hold ROMs named exactly "slave" and "master"; if either is missing or
            // fails IsValid, the update stops with the corrupted-file message.
            var slaveRom = container.Roms.FirstOrDefault(rom => rom.Identifier == "slave");
            var masterRom = container.Roms.FirstOrDefault(rom => rom.Identifier == "master");

            try
            {
                productTemporaryDisconnectDetected = false;
                productReconnectDetected = false;
                viewModel.IsUpdating = true;

                if (slaveRom == null || masterRom == null ||
                    !slaveRom.IsValid() || !masterRom.IsValid())
                {
                    throw new Exception(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_FirmwareFileCorrupted"));
                }

                // One receive buffer is shared by every order built below, so bytes left over from
                // one reply are still there when the next order parses.
                var buffer = new BinaryBuffer3(BinaryBuffer3.DefaultDataLimit);
                slaveWriteOrders = CreateWritingCommandTaskOrders(slaveRom, buffer);
                masterWriteOrders = CreateWritingCommandTaskOrders(masterRom, buffer);

                //現在のタスク数
                int currentTaskSize = slaveWriteOrders.Count() * MaxCommandRetryCount + masterWriteOrders.Count();
                double oneTickProgress = 100.0 / currentTaskSize;

                // Targets 3, 2 and 1 all use the same slave order list and 0 uses the master list;
                // the loop below takes them as the dictionary enumerates them.
                var targetOrders = new byte[] { 0x03, 0x02, 0x01 }.ToDictionary(t => t, t => slaveWriteOrders);
                targetOrders.Add(0x00, masterWriteOrders);

                viewModel.MainViewModel.ProgressRate = 0;
                double progressRate = 0;

                foreach (var commandTaskSet in targetOrders)
                {
                    var target = commandTaskSet.Key;

                    //対象デバイス指定
                    var setTargetOrder = CreateTargetSelectOrders(target, buffer);
                    bool selectingDone = false;
                    int retryCount = 0;

                    // Target selection is retried on its own; a disconnect seen after any attempt
                    // goes straight to the lost-connection handling and skips the remaining
                    // attempts.
                    while (retryCount++ < MaxCommandRetryCount && !selectingDone)
                    {
                        selectingDone = await ExecuteCommandTaskOrders(setTargetOrder);

                        if (productTemporaryDisconnectDetected)
                        {
                            throw new ConnectionLostException();
                        }
                    }

                    if (!selectingDone)
                    {
                        throw new Exception("Can not select target.");
                    }

                    //ターゲットデバイスの指定ができたら
                    var beforeProgressRate = progressRate;

                    //writing
                    var commandTaskOrders = commandTaskSet.Value;
                    bool writingDone = false;
                    retryCount = 0;

                    while (retryCount++ < MaxCommandRetryCount && !writingDone)
                    {
                        // Each write attempt restarts from the first order, which is the start
                        // command, so the progress is rolled back to its value before this target;
                        // otherwise retries would push it past this target's share.
                        progressRate = beforeProgressRate;
                        Action actionForOneCommandSuccess = () => {
                            progressRate += oneTickProgress;
                            viewModel.MainViewModel.ProgressRate = (int)progressRate;
                        };

                        // A failed pass resends the whole ROM from the start command, not only the
                        // command that failed.
                        writingDone = await ExecuteCommandTaskOrders(commandTaskOrders, actionForOneCommandSuccess);

                        if (productTemporaryDisconnectDetected)
                        {
                            throw new ConnectionLostException();
                        }
                    }

                    if (!writingDone)
                    {
                        throw new Exception(string.Format("Software rewriting failed: [{0}]", target));
                    }
                }                
                succeeded = true;

                mainWindow.WriteToDebugWindow("SoftwareUpdateEnded!!");
                mainWindow.WriteToDebugWindow(string.Format("ProcessTime: {0}[ms]", (DateTime.Now - start).TotalMilliseconds));
                mainWindow.WriteToDebugWindow("**********************************************");
            }                        
            catch(ConnectionLostException)
            {
                // Reached only when the temporary-disconnect flag is set, so the finally block
                // skips its success or error dialog and this handler informs the user instead.
                viewModel.IsUpdating = false;
                viewModel.MainViewModel.ProgressRate = -1;

                var message = string.Format(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_ConnectionLostWhileFirmwareUpdate"), productName);

                // The 10000 ms wait runs on a worker thread so the UI thread stays free to handle
                // the reconnect event that sets the flag.
                await Task.Factory.StartNew(() => {
                    Util.SmartSleep(10000, () => productReconnectDetected, 10);
                });

                if (productReconnectDetected)
                {
                    //先に再認識されていたら
                    MessageBox.Show(message);
                }
                else
                {
                    // If no reconnect came in time, the message is queued as a task order for the
                    // main window, with the same 10000 value, instead of a blocking dialog.
                    mainWindow.RequestTaskOrder(
                    new NotifyToUserTaskOrder(
                            TaskType.NotifyToUserWhenEnded,
                            string.Format(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_ConnectionLostWhileFirmwareUpdate"), productName),
                            10000,
                            null));
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including selection or write passes that used up their three
                // attempts, is reported with its message in the finally block.
                succeeded = false;
                exceptionMessage = ex.Message;
            }
            finally
            {
                viewModel.IsUpdating = false;
                viewModel.MainViewModel.ProgressRate = -1;
                // On a temporary disconnect the result dialogs are skipped because the
                // lost-connection handler has already dealt with the user.
                if (!productTemporaryDisconnectDetected)
                {
                    if (succeeded)
                    {
                        mainWindow.ViewModel.ProcessType = ProcessType.Waiting;

                        (viewModel.MainViewModel.ConnectedProduct as Product.TW870.TW870R).UpdateVersion(this.container.Version);
                        // After UpdateVersion sets the device version to the file's version, the
                        // recheck finds the versions equal, so the same file is now shown as old.
                        SetCompatibleCheckResultToViewModel(container, viewModel.MainViewModel.ConnectedProduct, viewModel);
                        MessageBox.Show(string.Format(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_FirmwareUpdateCompleted"), productName));
                    }
                    else
                    {
                        mainWindow.ViewModel.ProcessType = ProcessType.ErrorStopped;
                        MessageBox.Show(string.Format(WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("S_FirmwareUpdateError"), exceptionMessage), WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<string>("Error"));
                    }
                }
            }
        }

        /// <summary>
        /// Runs the orders one after another and resets each one first, so the same list can be
        /// sent again on a retry or to another target. It stops at the first order whose status is
        /// not Completed, and calls ticks only after an order succeeds.
        /// </summary>
        private async Task<bool> ExecuteCommandTaskOrders(List<CommandTaskOrder> commandTaskOrders, Action ticks = null)
        {
            mainWindow.WriteToDebugWindow("==================================\nExecutePhase");
            foreach (var taskorder in commandTaskOrders)
            {
                taskorder.Reset();
                await ExecuteCommandTaskOrderAsync(taskorder);

                if (taskorder.TaskStatus != PokayokeToolsSettings.TaskOrder.TaskStatus.Completed)
                {
                    mainWindow.WriteToDebugWindow("ExecutePhase: failed.\n==================================");
                    return false;
                }

                ticks?.Invoke();
            }
            mainWindow.WriteToDebugWindow("ExecutePhase: successfully.\n==================================");

            return true;
        }

        private List<CommandTaskOrder> CreateTargetSelectOrders(byte target, BinaryBuffer3 buffer)
        {
            var targetSelectOrders = new List<CommandTaskOrder>();

            // Command 0x31 with a one-byte payload naming the target, 0 for master and 3, 2 or 1
            // for the slaves.
            byte[] selectTargetCommand = UpdateCommandBase.GenerateCommandBytes(0x31, new byte[] { target });

            const int shortTimeoutValue = 3000;

            // Any reply with code 0x31 is accepted; whether the selection worked is read from its
            // status code in CreateCommandTaskOrder.
            targetSelectOrders.Add(CreateCommandTaskOrder(selectTargetCommand, shortTimeoutValue, buffer, command => command.CommandCode == 0x31));

            return targetSelectOrders;
        }

        /// <summary>
        /// Builds one start order, the chunked write orders and one end order for a ROM. The start
        /// and end orders get 10000 ms, which is longer than the 3000 ms for each write.
        /// </summary>
        private List<CommandTaskOrder> CreateWritingCommandTaskOrders(Rom rom, BinaryBuffer3 buffer)
        {
            const int largeTimeoutValue = 10000;
            const int shortTimeoutValue = 3000;


            byte[] start = UpdateCommandBase.GenerateCommandBytes(0x10, new byte[] { });
            // The ROM length is sent as three bytes, high byte first. On a little-endian machine a
            // length of 0x012345 gives GetBytes 45 23 01 00, Take(3) keeps 45 23 01 and Reverse
            // gives 01 23 45. Any bits above 24 are dropped.
            byte[] end = UpdateCommandBase.GenerateCommandBytes(0x30, BitConverter.GetBytes(rom.Source.Length).Take(3).Reverse().ToArray());

            // Expected end-reply payload: the CRC bytes with a 0x00 added and the whole array
            // reversed, so checksum bytes a, b become 00 b a.
            byte[] validCrcCommandPayload = CrcCalculator.ComputeChecksumBytes(rom.Source).Concat(new byte[] { 0x00 }).Reverse().ToArray();

            var commandTaskOrders = new List<CommandTaskOrder>();

            //128バイトに分けて送る
            int splitCountByMaxPayloadLength = (int)Math.Ceiling((rom.Source.Length / (double)MaxPayloadLength));
            for (int i = 0; i < splitCountByMaxPayloadLength; ++i)
            {
                var payload = rom.Source.Skip(i * MaxPayloadLength).Take(MaxPayloadLength).ToArray();
                var writeCommand = UpdateCommandBase.GenerateCommandBytes(0x20, payload);

                var taskOrder = CreateCommandTaskOrder(writeCommand, shortTimeoutValue, buffer, command => command.CommandCode == 0x20);

                commandTaskOrders.Add(taskOrder);
            }

            // The start order is put at index 0 after the loop, so the list always runs start,
            // writes, end.
            commandTaskOrders.Insert(0, CreateCommandTaskOrder(start, largeTimeoutValue, buffer, command => command.CommandCode == 0x10));
            // The end order counts as matched only when the device echoes the expected CRC
            // payload; a reply with a different CRC is dropped and the order then waits until it
            // times out.
            commandTaskOrders.Add(CreateCommandTaskOrder(end, largeTimeoutValue, buffer, command => command.CommandCode == 0x30 && command.Payload.SequenceEqual(validCrcCommandPayload)));

            return commandTaskOrders;
        }

        /// <summary>
        /// Hands the order to the main window's queue, then waits on a worker thread until the
        /// order is done, the temporary-disconnect flag is set, or its timeout plus 500 ms has
        /// passed. It returns whether the order Completed.
        /// </summary>
        private Task<bool> ExecuteCommandTaskOrderAsync(CommandTaskOrder commandTaskorder)
        {
            //命令実行の段階では表示以外の何かを行ったりしてはまずい
            mainWindow.RequestTaskOrder(commandTaskorder);

            return Task.Factory.StartNew<bool>(() =>
            {
                Util.SmartSleep(commandTaskorder.Timeout + TaskWaitingOffset, () => commandTaskorder.Done || productTemporaryDisconnectDetected, 10);
                return commandTaskorder.TaskStatus == PokayokeToolsSettings.TaskOrder.TaskStatus.Completed;
            });
        }

        private CommandTaskOrder CreateCommandTaskOrder(
            byte[] commandBytes,
            int timeout,
            BinaryBuffer3 buffer,
            Func<Valvaria.Product.Command.TW870R.Update.UpdateCommandBase, bool> evaluationFunc)
        {
            // The callback gets each chunk of received bytes. It returns true once a matching
            // reply has finished the order, and false while it still needs more bytes.
            return new CommandTaskOrder(commandBytes, timeout, (receivedBytes, taskOrder) => 
                {
                    var recvCommand = ParseReceivedBytes(receivedBytes, buffer, evaluationFunc);

                    if (recvCommand != null)
                    {
                        taskOrder.SetResultValue(recvCommand);
                        // Any matching reply marks the order done. A nonzero status code makes it
                        // UnknownError instead of Completed, which the caller treats as a failed pass.
                        taskOrder.SetDone(recvCommand.StatusCode == UpdateCommandBase.ValidStatusCodeValue ? PokayokeToolsSettings.TaskOrder.TaskStatus.Completed : PokayokeToolsSettings.TaskOrder.TaskStatus.UnknownError);
                        // Signals the order's ResetEvent after SetDone, so anything waiting on it
                        // sees the final status.
                        taskOrder.ResetEvent.Set();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }, null);
                
        }

        /// <summary>
        /// Adds the new bytes to the shared buffer and scans for frames that start with a start
        /// code. The byte after the key gives the frame's length, and the frame spans the key plus
        /// that many bytes. Frames that are invalid or rejected by evaluationFunc are removed and
        /// the scan goes on. The first frame that matches stops the scan and leaves any later bytes
        /// for the next call.
        /// </summary>
        private UpdateCommandBase ParseReceivedBytes(byte[] receivedBytes, BinaryBuffer3 buffer, Func<Valvaria.Product.Command.TW870R.Update.UpdateCommandBase, bool> evaluationFunc)
        {
            buffer.Write(receivedBytes);
            UpdateCommandBase updateCommand = null;

            while (true)
            {
                if (updateCommand != null) break;

                var keyPosition = buffer.FindFromHead(UpdateCommandBase.StartCodes);
                if (keyPosition == -1)
                {
                    buffer.Clear();
                    break;
                }
                var bytesFromKey = buffer.Pick(keyPosition, -1);

                // If the length byte or the declared length is not yet fully buffered, the loop
                // stops and waits for more bytes in a later callback.
                if (bytesFromKey.Length < 2) break;
                var parameterLength = bytesFromKey[1];

                if (parameterLength > bytesFromKey.Length - 1)
                {
                    break;
                }
                else
                {
                    var recvCommandBytes = buffer.Pick(keyPosition, keyPosition + parameterLength);
                    // Byte 2 of the frame is used as the command code (0 when a stray key byte with a
                    // length below 2 leaves none; such a frame is invalid), and the part after the
                    // three header bytes counts as payload.
                    var recvCommand = new UpdateCommandBase(recvCommandBytes.ElementAtOrDefault(2), recvCommandBytes.Length - 3, recvCommandBytes);

                    if (recvCommand.IsValid && evaluationFunc(recvCommand))
                    {
                        updateCommand = recvCommand;
                    }

                    // Removes any noise before the key together with the frame. For example, with
                    // the key at 1 and a length byte of 5, seven bytes are removed: one noise byte
                    // and the six-byte frame.
                    buffer.RemoveHead(keyPosition + 1 + parameterLength);
                }
            }

            return updateCommand;
        }

        /// <summary>
        /// Each change of visibility clears the result and runs Refresh, so the page starts again
        /// without a loaded file whenever it is shown or hidden.
        /// </summary>
        private void PaneIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            viewModel.ResultString = string.Empty;
            this.Refresh();
        }
    }

    /// <summary>
    /// Shared bindable state for pane view models in this namespace: the explanation, note and
    /// result texts, an error flag, and the modal's visibility and message. Each property setter
    /// goes through SetProperty.
    /// </summary>
    public abstract class ViewModelBase : Control.Pane.ViewModelBase
    {
        private string explanationString;
        public string ExplanationString
        {
            get { return this.explanationString; }
            set { this.SetProperty(ref this.explanationString, value); }
        }
        private string noteString;
        public string NoteString
        {
            get { return this.noteString; }
            set { this.SetProperty(ref this.noteString, value); }
        }
        private string resultString;
        public string ResultString
        {
            get { return this.resultString; }
            set { this.SetProperty(ref this.resultString, value); }
        }

        private bool hasError;
        public bool HasError
        {
            get { return this.hasError; }
            set { this.SetProperty(ref this.hasError, value); }
        }

        private bool modalIsVisible;
        public bool ModalIsVisible
        {
            get { return this.modalIsVisible; }
            set { this.SetProperty(ref this.modalIsVisible, value); }
        }
        private string modalMessage;
        public string ModalMessage
        {
            get { return this.modalMessage; }
            set { this.SetProperty(ref this.modalMessage, value); }
        }

        public ViewModelBase(ViewModel vm) : base(vm)
        {
            this.ExplanationString = string.Empty;
            this.NoteString = string.Empty;
            this.ResultString = string.Empty;
            this.hasError = false;

            // A new view model starts with the modal shown, which matches Refresh: the page stays
            // blocked until the device is known to be in update mode.
            this.ModalIsVisible = true;
            this.ModalMessage = string.Empty;
        }
    }
}
