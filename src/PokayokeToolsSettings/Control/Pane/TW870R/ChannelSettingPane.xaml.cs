/*
 * Shows and writes the four-entry transmission channel table of a connected TW870R. Refresh copies
 * the product's stored table into the view model, or leaves a modal up when the product is not a
 * TW870R in transmitter setting mode. A click on the setting button sends one ChannelTableCommand
 * through the main window's task queue and waits on that task. On success it writes the new values
 * back into the product object. EventOccurred sets a disconnect flag and a reconnect flag; the
 * click handler clears both before sending and polls them while waiting, so a disconnect ends the
 * wait early and a reconnect decides how a failure is reported.
 */
using Valvaria;
using Valvaria.IO;
using Valvaria.Product.Command.TW870R;
using PokayokeToolsSettings.Product.TW870;
using PokayokeToolsSettings.TaskOrder;
using System.Windows;
using System.Windows.Controls;
using WPFLocalizeExtension.Extensions;

namespace PokayokeToolsSettings.Control.Pane.TW870R
{
    /// <summary>
    /// Interaction logic for ChannelSettingPane.xaml
    /// </summary>
    public partial class ChannelSettingPane : PaneBase
    {
        public override string MenuTitle => LocExtension.GetLocalizedValue<string>("T_TransmissionChannel");

        public static readonly string ProcessIdentifier = "ChannelSetting";

        /// <summary>
        /// Milliseconds given to the command task. The click handler waits TaskTimeout +
        /// TaskWaitingOffset, 3000 + 500 = 3500 ms, before it checks the task status, and it reuses
        /// TaskTimeout as the timeout of the connection-lost notification.
        /// </summary>
        public const int TaskTimeout = 3000;
        public const int TaskWaitingOffset = 500;

        /// <summary>
        /// One shared command instance serves both as the template for the outgoing bytes and as
        /// the pattern that replies are matched against with FoundStream.Is.
        /// </summary>
        static readonly Valvaria.Product.Command.TW870R.ChannelTableCommand ChannelTableSetCommand = new Valvaria.Product.Command.TW870R.ChannelTableCommand(true);

        ChannelSettingPaneViewModel viewModel;
        /// <summary>
        /// Both flags are set by EventOccurred and cleared at the start of each setting attempt,
        /// and the background waits in SettingButtonClicked read them.
        /// </summary>
        bool productTemporaryDisconnectDetected;
        bool productReconnectDetected;


        public ChannelSettingPane(MainWindow mw) : base(mw)
        {
            InitializeComponent();
            viewModel = new ChannelSettingPaneViewModel(mainWindow.ViewModel);
            DataContext = viewModel;
            Refresh();
        }

        /// <summary>
        /// A reconnect also refreshes, so the table shown matches the product once it is back. A
        /// temporary disconnect only sets the flag and leaves the pane as it is.
        /// </summary>
        public override void EventOccurred(ApplicationEvent ev)
        {
            switch (ev.Code)
            {
                case EventCode.LanguageChanged:
                case EventCode.ProductConnected:
                    Refresh();
                    break;

                case EventCode.ProductReconnected:
                    productReconnectDetected = true;
                    Refresh();
                    break;

                case EventCode.ProductTemporaryDisconnected:
                    productTemporaryDisconnectDetected = true;
                    break;
            }
        }

        public override void Refresh()
        {
            viewModel.Initialize();
            viewModel.ReloadFromMain();


            // The modal starts visible with the incompatible-mode message and is hidden below only
            // for a TW870R in transmitter setting mode, so any other state keeps it up.
            viewModel.ModalIsVisible = true;
            viewModel.ExplanationString = string.Format(LocExtension.GetLocalizedValue<string>("S_ChannelTableSettingExplanation"), viewModel.MainViewModel.ConnectedProduct.ProductTypeString);
            viewModel.NoteString = string.Format(LocExtension.GetLocalizedValue<string>("S_ChannelTableSettingNote"), viewModel.MainViewModel.ConnectedProduct.ProductTypeString);
            viewModel.ModalMessage = string.Format(LocExtension.GetLocalizedValue<string>("S_OperationModeIsNotCompatible"), viewModel.MainViewModel.ConnectedProduct.ProductTypeString, LocExtension.GetLocalizedValue<string>("TransmitterSettingMode"));
            if (mainWindow.ViewModel.ConnectedProduct is PokayokeToolsSettings.Product.TW870.TW870R tw870r)
            {

                if (tw870r.IsTransmitterSettingMode())
                {
                    viewModel.ModalIsVisible = false;
                    // Without a stored table the channel fields are not touched, and only the
                    // error text is set.
                    if (!tw870r.IsExistsChannelTable())
                    {
                        viewModel.ResultString = LocExtension.GetLocalizedValue<string>("S_ChannelTableSettingChannelTableIsNotExists");
                        viewModel.HasError = true;
                    }
                    else
                    {

                        viewModel.ResultString = string.Empty;
                        viewModel.HasError = false;

                        // Only the first four entries are read, so this expects the table to hold
                        // at least four.
                        viewModel.Channel1 = tw870r.ChannelTable[0];
                        viewModel.Channel2 = tw870r.ChannelTable[1];
                        viewModel.Channel3 = tw870r.ChannelTable[2];
                        viewModel.Channel4 = tw870r.ChannelTable[3];



                    }
                }
            }
        }

        public override bool CanVisible(PokayokeToolsSettings.Product.IProduct product)
        {
            return product is PokayokeToolsSettings.Product.TW870.TW870R;
        }

        private async void SettingButtonClicked(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // This is read before anything is sent, so the product name is still at hand for the
            // connection-lost notice in the catch block.
            string productTypeString = viewModel.MainViewModel.ConnectedProduct.ProductTypeString;

            if (button == null)
                return;

            // All four channels must differ. If any uniqueness flag is false, nothing is sent and
            // the button is never disabled.
            if (!viewModel.Channel1IsUnique || !viewModel.Channel2IsUnique || !viewModel.Channel3IsUnique || !viewModel.Channel4IsUnique)
            {
                MessageBox.Show(LocExtension.GetLocalizedValue<string>("S_ChannelTableSettingAllValuesMustUnique"));
                return;
            }

            try
            {
                // The button stays disabled until the finally block, which blocks a second
                // parallel attempt. Both flags are cleared so that events from an earlier attempt
                // cannot end this wait.
                button.IsEnabled = false;
                productTemporaryDisconnectDetected = false;
                productReconnectDetected = false;

                viewModel.MainViewModel.ProcessType = ProcessType.WaitingResponseWhileSetting;
                viewModel.MainViewModel.ModalMessage = string.Format(LocExtension.GetLocalizedValue<string>("S_WhileSetting"), viewModel.MainViewModel.ConnectedProduct.ProductTypeString);

                // A new converter per click collects the reply bytes for this task only, and the
                // local CommandTaskEvaluation captures it.
                StreamConverter sc = new StreamConverter(ChannelTableSetCommand);
                // The payload is the four channels joined by commas; for example, 11, 12, 13 and
                // 14 become "11,12,13,14".
                byte[] bytes = ChannelTableSetCommand.GenerateCommandBytes(string.Format("{0},{1},{2},{3}", viewModel.Channel1, viewModel.Channel2,
                    viewModel.Channel3, viewModel.Channel4));

                // タスクを作る
                CommandTaskOrder task = new CommandTaskOrder(bytes, TaskTimeout, CommandTaskEvaluation);

                mainWindow.RequestTaskOrder(task);

                // Start time for the minimum display check in the wait condition below.
                var currentDateTime = System.DateTime.Now;
                // 待機処理
                await System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // Waits up to 3500 ms with the given condition. The condition stays false
                    // until Constants.MinSettingInProgressTime has passed, and after that it ends
                    // the wait on task completion or on a temporary disconnect.
                    return Util.SmartSleep(TaskTimeout + TaskWaitingOffset, () =>
                    {
                        // 通信が即終わってしまった場合 => ダイアログが不自然に見えるので一時停止させる。
                        if ((System.DateTime.Now - currentDateTime).TotalMilliseconds < Constants.MinSettingInProgressTime) { return false; }

                        return task.Done || productTemporaryDisconnectDetected;
                    }, 10);
                });

                // A disconnect during the wait goes to the same catch block as a failed task.
                if (productTemporaryDisconnectDetected)
                    throw new ConnectionLostException();


                // Any status other than Completed, including a task still pending after the wait,
                // is treated as a lost connection.
                if (task.TaskStatus == TaskStatus.Completed)
                {
                    mainWindow.ViewModel.ProcessType = ProcessType.Waiting;
                    viewModel.HasError = false;
                    // The product object's table is updated only after the product confirmed the
                    // command, so a later Refresh shows the written values.
                    viewModel.ResultString = LocExtension.GetLocalizedValue<string>("S_ChannelTableChanged");

                    (viewModel.MainViewModel.ConnectedProduct as PokayokeToolsSettings.Product.TW870.TW870R).UpdateChannelTable(new System.Collections.Generic.List<int> { viewModel.Channel1, viewModel.Channel2, viewModel.Channel3, viewModel.Channel4 });
                }
                else
                {
                    throw new ConnectionLostException();
                }


                // Called with received bytes. It feeds them into sc and drains what the converter
                // has found. On the first matching reply that reports success, it stores the reply
                // as the task result, signals the task's ResetEvent and returns true. Replies that
                // do not match or do not succeed are dropped, and false is returned.
                bool CommandTaskEvaluation(byte[] receivedBytes, CommandTaskOrder taskOrder)
                {
                    sc.Write(receivedBytes);

                    System.Collections.Generic.List<StreamConverter.FoundStream> list = sc.GetList();
                    // Flushing after each read keeps a found stream from being handled again on
                    // the next call.
                    sc.FlushList();

                    foreach (StreamConverter.FoundStream item in list)
                    {
                        if (item.Is(ChannelTableSetCommand))
                        {
                            ChannelTableCommand com = new Valvaria.Product.Command.TW870R.ChannelTableCommand(ChannelTableSetCommand, item.Bytes);

                            if (com.IsCommandSuccessfully())
                            {
                                taskOrder.SetResultValue(com);
                                taskOrder.ResetEvent.Set();

                                return true;
                            }
                        }
                    }

                    return false;
                }
            }
            catch (ConnectionLostException)
            {
                // Waits up to 9000 ms for a ProductReconnected event to decide how the failure is
                // reported.
                await System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    return Util.SmartSleep(9000, () =>
                    {
                        return productReconnectDetected;
                    }, 10);
                });

                viewModel.HasError = true;

                // After a reconnect the pane shows a generic error, because the setting was not
                // confirmed. Without one, the user is told through a notification task that the
                // connection was lost.
                if (productReconnectDetected)
                {
                    mainWindow.ViewModel.ProcessType = ProcessType.ErrorStopped;
                    viewModel.ResultString = string.Format(LocExtension.GetLocalizedValue<string>("S_ErrorOccurred"), string.Empty);
                }
                else
                {
                    mainWindow.RequestTaskOrder(new NotifyToUserTaskOrder(TaskType.NotifyToUserWhenEnded,
                    string.Format(LocExtension.GetLocalizedValue<string>("S_ConnectionLostWhileSetting"), productTypeString), TaskTimeout));
                }
            }
            finally
            {
                button.IsEnabled = true;
            }
        }

        /// <summary>
        /// ResultString is cleared here because Refresh sets it only in transmitter setting mode.
        /// Otherwise the result of the last attempt would stay on screen.
        /// </summary>
        private void PaneIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            viewModel.ResultString = string.Empty;
            Refresh();
        }
    }
}
