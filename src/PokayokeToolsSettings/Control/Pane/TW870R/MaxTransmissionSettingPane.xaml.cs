/*
 * Lets the user choose a maximum transmission count for a connected TW870R and send it; a modal
 * covers the pane unless the receiver is in transmitter setting mode. EventOccurred refreshes the
 * pane and sets two flags, one for a temporary disconnect and one for a reconnect.
 * ApplyButtonClicked clears both flags before it sends, then polls them while it waits. The apply
 * handler queues a command task on the main window and waits off the UI thread until the task is
 * done, a disconnect is seen or the time runs out. It then either records the new count on the
 * product, or waits for a reconnect and shows an error result or a connection-lost notice.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Valvaria.IO;
using Valvaria.Product.Command.TW870R;
using PokayokeToolsSettings.TaskOrder;
using WPFLocalizeExtension.Extensions;

namespace PokayokeToolsSettings.Control.Pane.TW870R
{
    /// <summary>
    /// Interaction logic for MaxTransmissionSettingPane.xaml
    /// </summary>
    public partial class MaxTransmissionSettingPane : PaneBase
    {
        public override string MenuTitle => LocExtension.GetLocalizedValue<string>("T_MaxTransmissionCount");

        /// <summary>
        /// The apply wait below uses TaskTimeout + TaskWaitingOffset, 3000 + 500 = 3500 ms, half a
        /// second beyond the command's own timeout.
        /// </summary>
        public const int TaskTimeout = 3000;
        public const int TaskWaitingOffset = 500;

        /// <summary>
        /// Identifies the set command's reply in the received stream.
        /// </summary>
        static readonly MaxTransmissionCountCommand MaxTransmissionCountSetCommand = new MaxTransmissionCountCommand(true);

        MaxTransmissionPaneViewModel viewModel;
        /// <summary>
        /// Both flags are set from EventOccurred and read by the polling lambdas on pool threads.
        /// ApplyButtonClicked resets both flags at the start of each apply.
        /// </summary>
        bool productTemporaryDisconnectDetected;
        bool productReconnectDetected;

        public MaxTransmissionSettingPane(MainWindow mw) : base(mw)
        {
            InitializeComponent();
            viewModel = new MaxTransmissionPaneViewModel(mainWindow.ViewModel);
            DataContext = viewModel;
            Refresh();
        }

        public override void EventOccurred(ApplicationEvent ev)
        {
            switch (ev.Code)
            {
                case EventCode.LanguageChanged:
                case EventCode.ProductConnected:
                    Refresh();
                    break;

                // Sets the flag that the lost-connection branch of the apply handler waits for.
                case EventCode.ProductReconnected:
                    productReconnectDetected = true;
                    Refresh();
                    break;

                // The event is only recorded here. A running apply stops waiting for its reply
                // once it sees this flag.
                case EventCode.ProductTemporaryDisconnected:
                    productTemporaryDisconnectDetected = true;
                    break;
            }
        }

        /// <summary>
        /// The modal is hidden only when a TW870R is in transmitter setting mode, as in the channel
        /// tab; the product's current count is selected.
        /// </summary>
        public override void Refresh()
        {
            viewModel.Refresh();
            var productTypeString = viewModel.MainViewModel.ConnectedProduct.ProductTypeString;
            // The modal is shown by default and hidden below only for a matching product, so any
            // other product or mode keeps it up with the message built here.
            viewModel.ModalIsVisible = true;
            viewModel.ExplanationString = LocExtension.GetLocalizedValue<string>("S_MaxTransmissionCountExplanation").Replace("<br>", "\n");
            viewModel.NoteString = (LocExtension.GetLocalizedValue<string>("S_MaxTransmissionCountNote1") + "\n" + LocExtension.GetLocalizedValue<string>("S_MaxTransmissionCountNote2")).Replace("<br>", "\n");
            viewModel.ModalMessage = string.Format(LocExtension.GetLocalizedValue<string>("S_OperationModeIsNotCompatible"), productTypeString, LocExtension.GetLocalizedValue<string>("TransmitterSettingMode"));
            if (mainWindow.ViewModel.ConnectedProduct is PokayokeToolsSettings.Product.TW870.TW870R tw870r && tw870r.IsTransmitterSettingMode())
            {
                viewModel.ModalIsVisible = false;
                // Selects the supported entry equal to the product's current count. With no match
                // the selection becomes null, and then the apply button returns without sending.
                viewModel.SelectedMaxTransmissionCount = viewModel.SupportedValues.FirstOrDefault(value => value.MaxTransmissionCount == tw870r.MaxTransmissionCount);
            }
        }

        public override bool CanVisible(PokayokeToolsSettings.Product.IProduct product)
        {
            return product is PokayokeToolsSettings.Product.TW870.TW870R;
        }

        private async void ApplyButtonClicked(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var selected = viewModel.SelectedMaxTransmissionCount;
            string productTypeString = viewModel.MainViewModel.ConnectedProduct.ProductTypeString;

            // The return comes before the try, so the finally block never runs with a null button.
            if (button == null || selected == null)
                return;

            try
            {
                button.IsEnabled = false;
                // The flags are cleared before sending, so an event from an earlier attempt cannot
                // end this wait at once.
                productTemporaryDisconnectDetected = false;
                productReconnectDetected = false;

                viewModel.MainViewModel.ProcessType = ProcessType.WaitingResponseWhileSetting;
                viewModel.MainViewModel.ModalMessage = string.Format(LocExtension.GetLocalizedValue<string>("S_WhileSetting"), productTypeString);

                StreamConverter sc = new StreamConverter(MaxTransmissionCountSetCommand);
                // Only a frame of the set command that reports success sets the task's reset event
                // and returns true. Any other chunk returns false.
                CommandTaskOrder task = new CommandTaskOrder(MaxTransmissionCountCommand.GenerateSetCommandBytes(selected.MaxTransmissionCount), TaskTimeout, (receivedBytes, taskOrder) =>
                {
                    sc.Write(receivedBytes);
                    var list = sc.GetList();
                    sc.FlushList();

                    // Only an OK reply to the set command counts as done.
                    foreach (StreamConverter.FoundStream item in list.Where(item => item.Is(MaxTransmissionCountSetCommand)))
                    {
                        if (new MaxTransmissionCountCommand(MaxTransmissionCountSetCommand, item.Bytes).IsCommandSuccessfully())
                        {
                            taskOrder.ResetEvent.Set();
                            return true;
                        }
                    }
                    return false;
                });

                mainWindow.RequestTaskOrder(task);

                var currentDateTime = System.DateTime.Now;
                await System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // Runs on a pool thread so the window's thread is not blocked. The condition
                    // gets up to 3500 ms to hold.
                    return Util.SmartSleep(TaskTimeout + TaskWaitingOffset, () =>
                    {
                        // A reply that comes at once still keeps the message up for a moment.
                        if ((System.DateTime.Now - currentDateTime).TotalMilliseconds < Constants.MinSettingInProgressTime) { return false; }

                        return task.Done || productTemporaryDisconnectDetected;
                    }, 10);
                });

                // A disconnect flag counts as a failure even if the task completed. A task that
                // timed out or is still running is treated the same as a lost connection.
                if (productTemporaryDisconnectDetected || task.TaskStatus != TaskStatus.Completed)
                    throw new ConnectionLostException();

                mainWindow.ViewModel.ProcessType = ProcessType.Waiting;
                viewModel.HasError = false;
                viewModel.ResultString = LocExtension.GetLocalizedValue<string>("S_MaxTransmissionCountChanged");
                (viewModel.MainViewModel.ConnectedProduct as PokayokeToolsSettings.Product.TW870.TW870R).UpdateMaxTransmissionCount(selected.MaxTransmissionCount);
            }
            catch (ConnectionLostException)
            {
                // Handled as the channel tab handles a lost connection.
                await System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // Gives the receiver up to 9000 ms to come back, which is seen through the
                    // ProductReconnected flag.
                    return Util.SmartSleep(9000, () =>
                    {
                        return productReconnectDetected;
                    }, 10);
                });

                viewModel.HasError = true;

                // If the receiver is back in time, the process stops with an error result. If it
                // is not, a notice task is queued and ProcessType is not changed here.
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

        private void PaneIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When visibility changes, the last apply result is cleared before the selection is
            // reloaded.
            viewModel.ResultString = string.Empty;
            Refresh();
        }
    }
}
