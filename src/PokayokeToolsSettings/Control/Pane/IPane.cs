using PokayokeToolsSettings.Product;
using System;

namespace PokayokeToolsSettings.Control.Pane
{
    /// <summary>
    /// 
    /// </summary>
    public interface IPane : IDisposable
    {
        /// <summary>
        /// 
        /// </summary>
        string MenuTitle { get; }
        /// <summary>
        /// 
        /// </summary>
        int MenuFontSize { get; }
        /// <summary>
        /// 
        /// </summary>
        void Refresh();
        /// <summary>
        /// 
        /// </summary>
        void LanguageChanged();
        /// <summary>
        /// 
        /// </summary>
        /// <param name="ev"></param>
        void EventOccurred(ApplicationEvent ev);
        /// <summary>
        /// 
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        bool CanVisible(IProduct product);
    }
}
