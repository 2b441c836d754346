// Stand-in for WPFLocalizeExtension's LocalizeDictionary (the package is not served by the registry here):
// the current culture, and the texts of the program's Properties/Resources for it.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary : INotifyPropertyChanged
    {
        private CultureInfo culture = CultureInfo.CurrentUICulture;
        private ResourceManager resourceManager;

        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public event PropertyChangedEventHandler PropertyChanged;

        public CultureInfo Culture
        {
            get => culture;
            set
            {
                culture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Culture)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            }
        }

        /// <summary>The text of the key in the entry assembly's Properties/Resources for the current culture.</summary>
        public string this[string key]
        {
            get
            {
                if (resourceManager == null)
                {
                    var assembly = Assembly.GetEntryAssembly();
                    resourceManager = new ResourceManager(assembly.GetName().Name + ".Properties.Resources", assembly);
                }
                return resourceManager.GetString(key, culture);
            }
        }
    }
}
