/*
 * Turns a date string into Chinese relative-time text in seconds, minutes, hours, days, months of
 * 30 days or years of 360 days. Null, blank, unparsable and future times all give an empty string.
 */
using System;
using System.Windows.Data;

namespace BookReader.WPF.Convert
{
    public class TimeIntervalConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var str = value as string;
            if (str == null || string.IsNullOrWhiteSpace(str))
                return "";

            try
            {
                var dateTime = DateTime.Parse(str);
                var interval = DateTime.Now.Subtract(dateTime);
                var seconds = interval.TotalSeconds;
                var days = interval.TotalDays;
                if (seconds < 0)
                    return "";
                // The 0 format rounds rather than truncates: 59.6 seconds shows as 60 with the
                // seconds unit.
                if (seconds < 60)
                    return seconds.ToString("0秒前");
                if (seconds < 60 * 60)
                    return interval.TotalMinutes.ToString("0分钟前");
                if (seconds < 60 * 60 * 24)
                    return interval.TotalHours.ToString("0小时前");
                if (seconds < 60 * 60 * 24 * 30)
                    return days.ToString("0天前");
                // Here days is at least 30. For example, 100 days gives 3.33, shown as 3 months;
                // 400 days falls through to 400/360 = 1.11, shown as 1 year.
                if (days < 30 * 12)
                    return (days / 30).ToString("0个月前");
                return (days / 30 / 12).ToString("0年前");
            }
            catch
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
