/*
 * Code-behind for the top pane, which shows a logo, a title, an explanation that depends on the
 * connection state, and a language picker. It builds a TopPaneViewModel over the main window's
 * view model and binds the pane to it. It then recomputes the localized texts whenever a product
 * connects, disconnects or reconnects, or the language changes. Choosing another language in the
 * combo box writes the code to both view models and notifies the main window.
 */
using PokayokeToolsSettings.Product;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using WPFLocalizeExtension.Extensions;

namespace PokayokeToolsSettings.Control.Pane.Common
{
    public partial class TopPane : PaneBase
    {
        override public string MenuTitle => LocExtension.GetLocalizedValue<string>("T_Top");

        private TopPaneViewModel viewModel;

        public TopPane(MainWindow mw) : base(mw)
        {
            mainWindow = mw;
            InitializeComponent();

            viewModel = new TopPaneViewModel(mainWindow.ViewModel);
            this.DataContext = viewModel;

            LoadValvariaLogo();

            // The view model must exist before this call, because Refresh reads its Connected
            // state and writes the localized strings into it.
            Refresh();
        }

        private void LoadValvariaLogo()
        {
            string resourceName = "PokayokeToolsSettings.Content.valvaria_logo_1200ppi.png";

            var image = new BitmapImage();
            // StreamSource only takes effect when it is set between BeginInit and EndInit.
            image.BeginInit();
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            image.StreamSource = stream;
            image.EndInit();

            logoImage.Source = image;
        }

        override public void EventOccurred(ApplicationEvent ev)
        {
            switch (ev.Code)
            {
                case EventCode.ProductConnected:
                case EventCode.LanguageChanged:
                case EventCode.ProductDisconnected:
                case EventCode.ProductReconnected:
                    Refresh();
                    break;
            }
        }

        public override void Refresh()
        {
            // The view model is refreshed first so that Connected and the language are current
            // before the texts are chosen.
            viewModel.Refresh();

            viewModel.Title = viewModel.Connected ? LocExtension.GetLocalizedValue<string>("S_StartSettingConnected") : LocExtension.GetLocalizedValue<string>("S_StartSetting");
            // When connected, the product type string is formatted into the localized template.
            // For example, a template "Connected to {0}" with type "X1" gives "Connected to X1".
            viewModel.ExplanationString = viewModel.Connected ? string.Format(LocExtension.GetLocalizedValue<string>("S_StartSettingProcedureConnected"), viewModel.MainViewModel.ConnectedProduct.ProductTypeString) : LocExtension.GetLocalizedValue<string>("S_StartSettingProcedure");
        }

        override public bool CanVisible(IProduct product) => true;

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is ComboBox cb))
            {
                return;
            }
            // Returning when the code already matches the current language stops a selection that
            // only mirrors the current language from triggering another language change.
            if (!(cb.SelectedItem is TopPaneViewModel.LanguageSet lang) || lang.Code == viewModel.Language)
            {
                return;
            }

            viewModel.Language = lang.Code;
            mainWindow.ViewModel.Language = lang.Code;
            mainWindow.LanguageChanged();
        }
    }
}
