using System;
using System.Windows.Controls;
using PokayokeToolsSettings.Control.Pane;

namespace PokayokeToolsSettings.Control.Common
{
    /// <summary>
    /// Tab of the main menu: the pane's title as header and the pane itself as content.
    /// </summary>
    public class CustomizedTabItem : TabItem, IDisposable
    {
        private readonly IPane pane;

        /// <summary>
        /// Marks the version tab, which stays last while product tabs are inserted in front of it.
        /// </summary>
        public bool IsVersionTab { get; }

        public CustomizedTabItem(IPane pane, bool isVersionTab = false)
        {
            this.pane = pane;
            IsVersionTab = isVersionTab;
            Content = pane;
            UpdateHeader();
        }

        /// <summary>
        /// Events come from the watch loop and the serial thread, so the pane receives them on the
        /// window's thread; queued rather than waited for, since the senders may hold locks or the
        /// serial port that the window's thread needs.
        /// </summary>
        public void EventOccurred(ApplicationEvent ev)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                pane.EventOccurred(ev);
                if (ev.Code == EventCode.LanguageChanged)
                {
                    UpdateHeader();
                }
            }));
        }

        public void Dispose()
        {
            pane.Dispose();
        }

        private void UpdateHeader()
        {
            Header = new TextBlock { Text = pane.MenuTitle, FontSize = pane.MenuFontSize };
        }
    }
}
