using System.Collections.ObjectModel;
using WPFLocalizeExtension.Extensions;

namespace PokayokeToolsSettings.Control.Pane.TW870R
{
    /// <summary>
    /// Interaction logic for MonitorPane.xaml: lists the signals a receiver in monitor mode reports.
    /// </summary>
    public partial class MonitorPane : PaneBase
    {
        public override string MenuTitle => LocExtension.GetLocalizedValue<string>("T_Monitoring");

        MonitorPaneViewModel viewModel;

        public MonitorPane(MainWindow mw) : base(mw)
        {
            InitializeComponent();
            viewModel = new MonitorPaneViewModel(mainWindow.ViewModel);
            DataContext = viewModel;
            Refresh();
        }

        /// <summary>
        /// Each MonitorSignalReceived event (its Detail is the TW800SignalMonitor) becomes a row,
        /// newest first.
        /// </summary>
        public override void EventOccurred(ApplicationEvent ev)
        {
            switch (ev.Code)
            {
                case EventCode.LanguageChanged:
                case EventCode.ProductConnected:
                case EventCode.ProductReconnected:
                    Refresh();
                    break;

                case EventCode.MonitorSignalReceived:
                    viewModel.Signals.Insert(0, ev);
                    break;
            }
        }

        /// <summary>
        /// The modal is hidden only when a TW870R is in monitor mode.
        /// </summary>
        public override void Refresh()
        {
            viewModel.ReloadFromMain();
            viewModel.ModalIsVisible = !(mainWindow.ViewModel.ConnectedProduct is PokayokeToolsSettings.Product.TW870.TW870R tw870r && tw870r.IsMonitorMode());
            viewModel.ModalMessage = string.Format(LocExtension.GetLocalizedValue<string>("S_OperationModeIsNotCompatible"), viewModel.MainViewModel.ConnectedProduct.ProductTypeString, LocExtension.GetLocalizedValue<string>("MonitorMode"));
        }

        public override bool CanVisible(PokayokeToolsSettings.Product.IProduct product)
        {
            return product is PokayokeToolsSettings.Product.TW870.TW870R;
        }
    }

    /// <summary>
    /// モニタペインのView Model。
    /// </summary>
    public class MonitorPaneViewModel : ViewModelBase
    {
        public ObservableCollection<ApplicationEvent> Signals { get; } = new ObservableCollection<ApplicationEvent>();

        public MonitorPaneViewModel(ViewModel mainViewModel) : base(mainViewModel)
        {
        }
    }
}
