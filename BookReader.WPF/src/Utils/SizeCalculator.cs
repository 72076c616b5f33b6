/*
 * Computes a scale factor and a window size from the desktop work area, relative to a 1280 x 720
 * reference.
 */
using System.Windows;

namespace BookReader.WPF.Utils
{
    public class SizeCalculator
    {
        public static double _REF_WIDTH = 1280.0;
        public static double _REF_HEIGHT = 720.0;
        public static readonly double _DESKTOP_SIZE_RATE = 0.8;

        public static double GetRate(double refWidth, double refHeight)
        {
            double screenHeight = SystemParameters.WorkArea.Height;
            double screenWidth = SystemParameters.WorkArea.Width;
            // Takes the smaller of the width and height ratios so that both dimensions fit.
            double ratio = screenWidth / refWidth;
            double ratioh = screenHeight / refHeight;

            if (ratio > ratioh)
            {
                ratio = ratioh;
            }

            // Screens larger than the reference are capped at 0.9 instead of being scaled up.
            if (ratio > 1.0)
            {
                ratio = 0.9;
            }

            // Small screens are raised in 0.1 steps until the width reaches 900 or the ratio
            // reaches 1; for example, a 1200-wide screen at 0.6 goes to 0.7 and then about 0.8,
            // giving about 960.
            while (screenWidth * ratio < 900.0 && ratio < 1.0)
            {
                ratio += 0.1;
            }


            return ratio;
        }

        public static Size GetSizeByWorkArea()
        {
            double screenHeight = System.Windows.SystemParameters.WorkArea.Height;
            double screenWidth = System.Windows.SystemParameters.WorkArea.Width;

            double ratio = GetRate(_REF_WIDTH, _REF_HEIGHT);
            double width = screenWidth * ratio;
            // Height keeps the reference aspect, so a width of 1152 gives 648.
            double height = _REF_HEIGHT / _REF_WIDTH * width;
            return new Size(width, height);
        }
    }
}
