/*
 * Declares three string dependency properties on a Button that name its normal, hover and pressed
 * pictures. The CLR properties only forward to GetValue and SetValue, so a template, a style or a
 * binding reading the dependency property sees the same value as code using the wrapper.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalroVel.Controls
{
    /// <summary>
    /// Button drawn as a picture: NormalImagePath, with HoverImagePath under the mouse and
    /// PressImagePath while pressed when those are set (template in Style/ControlStyle.xaml).
    /// </summary>
    public class ImageButton : Button
    {
        /// <summary>
        /// The default is the empty string, not null, and AffectsRender makes any change redraw the
        /// button.
        /// </summary>
        public static readonly DependencyProperty NormalImagePathProperty =
        DependencyProperty.Register("NormalImagePath", typeof(string), typeof(ImageButton),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty HoverImagePathProperty =
        DependencyProperty.Register("HoverImagePath", typeof(string), typeof(ImageButton),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PressImagePathProperty =
        DependencyProperty.Register("PressImagePath", typeof(string), typeof(ImageButton),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Keep this wrapper a bare GetValue/SetValue pair: WPF sets XAML and binding values
        /// straight on the dependency property and skips this setter.
        /// </summary>
        public string NormalImagePath
        {
            get { return (string)GetValue(NormalImagePathProperty); }
            set { SetValue(NormalImagePathProperty, value); }
        }

        public string HoverImagePath
        {
            get { return (string)GetValue(HoverImagePathProperty); }
            set { SetValue(HoverImagePathProperty, value); }
        }

        public string PressImagePath
        {
            get { return (string)GetValue(PressImagePathProperty); }
            set { SetValue(PressImagePathProperty, value); }
        }
    }
}
