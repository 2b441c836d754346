/*
 * Gives windows a default style that sets their font to Arial, installed once when the application
 * object is constructed.
 */
using System.Windows;
using System.Windows.Media;

namespace PokayokeToolsSettings
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            Style windowStyle = new Style(typeof(Window));
            windowStyle.Setters.Add(new Setter(Window.FontFamilyProperty, new FontFamily("Arial")));
            // Makes this style the Style property's default for Window, so windows with no
            // explicit Style use Arial; overriding metadata twice for one type throws.
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata { DefaultValue = windowStyle });
        }
    }
}
