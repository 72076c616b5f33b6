/*
 * Display converter that drops line breaks from a string and trims trailing spaces from each
 * piece. Values that aren't strings pass through, and ConvertBack returns its input unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BookReader.WPF.Convert
{
    public class TextWrapConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is string))
            {
                return value;
            }
            // Splits on each character of Environment.NewLine separately, so "ab  \r\ncd" gives
            // "ab  ", "" and "cd", which join as "abcd".
            string[] values = value.ToString().Split(Environment.NewLine.ToCharArray());

            string result = "";
            for (int i = 0; i < values.Length; i++)
            {
                result += values[i].TrimEnd(' ');
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
