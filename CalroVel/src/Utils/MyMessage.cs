using System.Globalization;
using BookReader.WPF.Convert;

namespace CalroVel.Utils
{
    public static class MyMessage
    {
        /// <summary>
        /// How long ago time was, e.g. "3分钟前"; the reader's TimeIntervalConvert rule.
        /// </summary>
        public static string GetTimeDuration(string time)
        {
            return new TimeIntervalConvert().Convert(time, typeof(string), null, CultureInfo.CurrentCulture) as string;
        }
    }
}
