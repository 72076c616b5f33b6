/*
 * Extends RadioButton with dependency properties that a control template can bind to: image paths
 * per visual state (normal, hover, press, checked, disabled), image size and stretch, a text and
 * its margin, border visibility and a sub-menu flag. The class adds no behaviour of its own. The
 * static constructor overrides DefaultStyleKey so WPF looks up an implicit style keyed by this
 * type, and that style has to supply all the visuals. Every property is registered with
 * AffectsRender, so changing any of them triggers a new render pass.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BookReader.WPF.Controls
{
    public class ImgRbtWithoutText: RadioButton
    {
        /// <summary>
        /// Margin for the text, zero on every side by default.
        /// </summary>
        public static readonly DependencyProperty TxtMarginProperty =
        DependencyProperty.Register("TxtMargin", typeof(Thickness), typeof(ImgRbtWithoutText),
                new FrameworkPropertyMetadata(new Thickness(0, 0, 0, 0), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(ImgRbtWithoutText),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The default must be the double literal 0.0; a metadata default whose type differs from
        /// the registered double type makes Register throw when the type is initialized.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
        DependencyProperty.Register("ImageWidth", typeof(double), typeof(ImgRbtWithoutText),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The same double-default rule as ImageWidth applies here.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty =
        DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImgRbtWithoutText),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// All the image path properties default to an empty string; what is shown for an empty
        /// path depends on the style.
        /// </summary>
        public static readonly DependencyProperty NormalImagePathProperty =
        DependencyProperty.Register("NormalImagePath", typeof(string), typeof(ImgRbtWithoutText),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty HoverImagePathProperty =
                DependencyProperty.Register("HoverImagePath", typeof(string), typeof(ImgRbtWithoutText),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PressImagePathProperty =
        DependencyProperty.Register("PressImagePath", typeof(string), typeof(ImgRbtWithoutText),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty CheckImagePathProperty =
        DependencyProperty.Register("CheckImagePath", typeof(string), typeof(ImgRbtWithoutText),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty DisableImagePathProperty =
        DependencyProperty.Register("DisableImagePath", typeof(string), typeof(ImgRbtWithoutText),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Defaults to Hidden, which keeps the border's layout space, unlike Collapsed.
        /// </summary>
        public static readonly DependencyProperty BorderVisibilityProperty =
        DependencyProperty.Register("BorderVisibility", typeof(Visibility), typeof(ImgRbtWithoutText),
                new FrameworkPropertyMetadata(Visibility.Hidden, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Uniform scales the image to fit while keeping its aspect ratio.
        /// </summary>
        public static readonly DependencyProperty ImgStretchProperty =
        DependencyProperty.Register("ImgStretch", typeof(Stretch), typeof(ImgRbtWithoutText),
                new FrameworkPropertyMetadata(Stretch.Uniform, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty HasSubMenuProperty =
        DependencyProperty.Register("HasSubMenu", typeof(bool), typeof(ImgRbtWithoutText),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Without this override the control would use the plain RadioButton style instead of one
        /// keyed to ImgRbtWithoutText.
        /// </summary>
        static ImgRbtWithoutText()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ImgRbtWithoutText), new FrameworkPropertyMetadata(typeof(ImgRbtWithoutText)));
        }

        /// <summary>
        /// The CLR wrappers only forward to GetValue and SetValue. XAML and bindings set the
        /// dependency property directly and bypass them, so logic added to a wrapper would not
        /// always run.
        /// </summary>
        public Thickness TxtMargin
        {
            get { return (Thickness)GetValue(TxtMarginProperty); }
            set { SetValue(TxtMarginProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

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

        public string CheckImagePath
        {
            get { return (string)GetValue(CheckImagePathProperty); }
            set { SetValue(CheckImagePathProperty, value); }
        }

        public string DisableImagePath
        {
            get { return (string)GetValue(DisableImagePathProperty); }
            set { SetValue(DisableImagePathProperty, value); }
        }

        public Visibility BorderVisibility
        {
            get { return (Visibility)GetValue(BorderVisibilityProperty); }
            set { SetValue(BorderVisibilityProperty, value); }
        }

        public Stretch ImgStretch
        {
            get { return (Stretch)GetValue(ImgStretchProperty); }
            set { SetValue(ImgStretchProperty, value); }
        }

        public bool HasSubMenu
        {
            get { return (bool)GetValue(HasSubMenuProperty); }
            set { SetValue(HasSubMenuProperty, value); }
        }
    }
}
