using System.Windows;

namespace CalroVel.Controls
{
    /// <summary>
    /// ImageButton with its Content beside the picture; ImageSize 0 leaves only the text.
    /// </summary>
    public class ImageTextButton : ImageButton
    {
        public static readonly DependencyProperty ImageSizeProperty =
        DependencyProperty.Register("ImageSize", typeof(double), typeof(ImageTextButton),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double ImageSize
        {
            get { return (double)GetValue(ImageSizeProperty); }
            set { SetValue(ImageSizeProperty, value); }
        }
    }
}
