/*
 * Converts a bool binding value to Visibility, where true shows the element and false collapses
 * it. Any value that is not a bool, including null, falls back to Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PokayokeToolsSettings.Control.Converter
{
    public class BoolVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is bool)
            {
                bool v = (bool)value;

                return v ? Visibility.Visible : Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        /// <summary>
        /// This reverses Convert, so only Visible gives true. Hidden and Collapsed both give false,
        /// and a value that is not a Visibility gives true.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility)
            {
                Visibility v = (Visibility)value;

                return v == Visibility.Visible;
            }

            return true;
        }
    }
}
