/*
 * Removes the DUMMY marker from a device name so the text can be shown, using the same regex
 * replacement in both binding directions.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

/// <summary>
/// デバイス名のDummyを除く Converter
/// </summary>
namespace PokayokeToolsSettings.Control.Converter
{
    public class DummyCutConverter : IValueConverter
    {
        // DUMMY, DUMMY_hoge 対応
        private static Regex DetectDummyPattern = new Regex("^DUMMY$|DUMMY_(.*)?$", RegexOptions.Compiled);
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The match is replaced by group 1, so "DUMMY" becomes "" and "DUMMY_Valve1" becomes
            // "Valve1". The second alternative has no start anchor, so "AB_DUMMY_C" becomes
            // "AB_C". A null value throws at ToString.
            return DetectDummyPattern.Replace(value.ToString(), @"$1");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DetectDummyPattern.Replace(value.ToString(), @"$1");
        }
    }
}
