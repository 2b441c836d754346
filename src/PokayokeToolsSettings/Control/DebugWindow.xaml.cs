using System.Windows;

namespace PokayokeToolsSettings.Control
{
    /// <summary>
    /// Shows the main view model's debug log (opened by /debug_window).
    /// </summary>
    public partial class DebugWindow : Window
    {
        public DebugWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Brings the newest message into view.
        /// </summary>
        public void ScrollToBottom()
        {
            if (0 < DebugLogList.Items.Count)
            {
                DebugLogList.ScrollIntoView(DebugLogList.Items[DebugLogList.Items.Count - 1]);
            }
        }
    }
}
