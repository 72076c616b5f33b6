/*
 * Binding converter: true gives Visible, while false, null and any non-bool value give Collapsed.
 * ConvertBack returns the input unchanged, so it does not map a Visibility back to bool.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace BookReader.WPF.Convert
{
    public class BoolToVisibilityCovert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is bool && (bool)value)
                return Visibility.Visible;
            return Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
