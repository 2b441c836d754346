// Stand-in for WPFLocalizeExtension's LocExtension (the package is not served by the registry here):
// {lex:Loc Key} in XAML, following a change of LocalizeDictionary.Instance.Culture, and GetLocalizedValue in code.
using System;
using System.Windows.Data;
using System.Windows.Markup;
using WPFLocalizeExtension.Engine;

[assembly: XmlnsDefinition("http://wpflocalizeextension.codeplex.com", "WPFLocalizeExtension.Extensions")]

namespace WPFLocalizeExtension.Extensions
{
    [MarkupExtensionReturnType(typeof(object))]
    public class LocExtension : MarkupExtension
    {
        public string Key { get; set; }

        public LocExtension()
        {
        }

        public LocExtension(string key)
        {
            Key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var binding = new Binding($"[{Key}]") { Source = LocalizeDictionary.Instance, Mode = BindingMode.OneWay };
            return binding.ProvideValue(serviceProvider);
        }

        public static T GetLocalizedValue<T>(string key)
        {
            return (T)(object)LocalizeDictionary.Instance[key];
        }
    }
}
