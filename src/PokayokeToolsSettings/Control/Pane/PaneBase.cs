/*
 * Base for the settings panes: each pane is a WPF user control that keeps a reference to the main
 * window passed to its constructor. Derived panes override the menu title, the per-product
 * visibility test and the notification hooks, which do nothing by default. The menu font size is
 * chosen from the language of the main window's view model.
 */
using PokayokeToolsSettings.Lib;
using PokayokeToolsSettings.Product;
using System;
using System.Windows.Controls;

namespace PokayokeToolsSettings.Control.Pane
{
    public abstract class PaneBase : UserControl, IPane, IDisposable
    {
        protected MainWindow mainWindow;

        /// <summary>
        /// Throws unless a derived pane overrides it, so every concrete pane must supply a title.
        /// </summary>
        public virtual string MenuTitle
            => throw new NotImplementedException();

        public virtual int MenuFontSize
        {
            get
            {
                // "ja-JP" gives 16 and "en-US" gives 12; any other value, including null, falls to
                // default and gives 16.
                switch (mainWindow.ViewModel.Language)
                {
                    case "ja-JP":
                        return 16;

                    case "en-US":
                        return 12;

                    default:
                        return 16;
                }
            }
        }

        public PaneBase(MainWindow mw)
        {
            mainWindow = mw;
        }

        /// <summary>
        /// 解放
        /// </summary>
        public virtual void Dispose() { }
        /// <summary>
        /// イベント通知
        /// </summary>
        /// <param name="ev">イベントの種別</param>
        public virtual void EventOccurred(ApplicationEvent ev) { }
        /// <summary>
        /// 言語設定変更通知
        /// </summary>
        public virtual void LanguageChanged() { }

        /// <summary>
        /// リフレッシュ通知
        /// </summary>
        public virtual void Refresh() { }
        /// <summary>
        /// Returns false for every product unless overridden.
        /// </summary>
        public virtual bool CanVisible(IProduct product) => false;

    }
}
