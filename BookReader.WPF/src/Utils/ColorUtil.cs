/*
 * Parses hex colour text into a WPF Color, returning Transparent with a logged warning for empty
 * input or input of the wrong length.
 */
using NLog;
using System;
using System.Windows.Media;

namespace BookReader.WPF.Utils
{
    public class ColorUtil
    {
        private static Logger logger = LogManager.GetLogger(typeof(ColorUtil).FullName);
        public static Color ToColor(string colorStr)
        {
            if (string.IsNullOrEmpty(colorStr))
            {
                logger.Warn("the colorstr is empty");
                return (Color)ColorConverter.ConvertFromString("Transparent");
            }

            // Surrounding spaces and any leading # are removed, so " #336699" becomes 336699.
            colorStr = colorStr.Trim().TrimStart(new char[] { '#' });
            if (colorStr.Length != 8 && colorStr.Length != 6)
            {
                logger.Warn("the length of colorstr must be 8 or 6");
                return (Color)ColorConverter.ConvertFromString("Transparent");
            }

            if (colorStr.Length == 6)
            {
                // Six digits get full opacity, so 336699 becomes FF336699.
                colorStr = "FF" + colorStr;
            }

            byte[] argb = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                char[] chars = colorStr.Substring(i * 2, 2).ToCharArray();
                byte high = toByte(chars[0]);
                byte low = toByte(chars[1]);
                // Each pair of hex digits makes one byte in A, R, G, B order; for example "3C"
                // gives 3 * 16 + 12 = 60.
                argb[i] = (byte)(low | (high << 4));
            }

            return Color.FromArgb(argb[0], argb[1], argb[2], argb[3]);
        }

        private static byte toByte(char c)
        {
            // Case-insensitive digit lookup that returns the digit's index, 0 to 15.
            return (byte)"0123456789ABCDEF".IndexOf(char.ToUpperInvariant(c));
        }
    }
}
