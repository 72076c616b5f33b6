/*
 * Reformats string binding values for display; null and non-string values pass through unchanged.
 * With no converter parameter, each line is trimmed and any line over 70 characters is cut into
 * 70-character pieces. With parameter s the whole text is only trimmed, and any other parameter
 * leaves the text as it is.
 */
using System;
using System.Windows.Data;

namespace BookReader.WPF.Convert
{
    public class TextTrimConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is string))
                return value;
            var res = value.ToString();
            var fillType = parameter as string;

            if (fillType == null)
            {
                // Splits only on Environment.NewLine, so on Windows a lone line feed stays inside
                // one line.
                string[] tempArr = res.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.None);
                res = "";
                for (int i = 0; i < tempArr.Length; i++)
                {
                    var x = tempArr[i].Trim();
                    if (x.Length > 70)
                    {
                        int count;
                        // A 150-character line yields pieces 0–69 and 70–139 in the loop, which
                        // stops when count reaches 210; the check below then adds 140–149.
                        for (count = 70; count < x.Length; count += 70)
                        {
                            res += x.Substring(count - 70, 70) + System.Environment.NewLine;
                        }
                        if (count - 70 < x.Length)
                        {
                            res += x.Substring(count - 70) + System.Environment.NewLine;
                        }
                    }
                    else res += x + System.Environment.NewLine;
                }
                res = res.Trim();
            }
            else if (fillType == "s")
            {
                res = res.Trim();
            }

            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
