using System.Windows;
using System.Windows.Controls;

namespace PokayokeToolsSettings.Control.Debug
{
    /// <summary>
    /// Debug menu (shown by /debug_menu): fakes the arrival and removal of the selected COM port.
    /// </summary>
    public partial class DebugMenu : UserControl
    {
        private MainWindow mainWindow;

        public DebugMenu()
        {
            InitializeComponent();
        }

        public void ConnectMainWindow(MainWindow mw)
        {
            mainWindow = mw;
        }

        private void ForceConnectButtonClicked(object sender, RoutedEventArgs e)
        {
            mainWindow?.ForceConnectProduct();
        }

        private void ForceDisconnectButtonClicked(object sender, RoutedEventArgs e)
        {
            mainWindow?.ForceDisconnectProduct();
        }
    }
}
