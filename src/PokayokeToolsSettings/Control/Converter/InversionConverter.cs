/*
 * Negates a bool binding value in both directions. Any value that is not a bool, such as null,
 * yields true instead of throwing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PokayokeToolsSettings.Control.Converter
{
    public class InversionConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool) || !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool) || !(bool)value;
        }
    }
}
