/*
 * Adds two string dependency properties to a TextBox, the hint text and its colour, for a template
 * to draw over the empty box.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalroVel.Controls
{
    /// <summary>
    /// TextBox that shows TipText in TipColor (e.g. "#C4C4C4") while it is empty.
    /// </summary>
    public class TipTextBox : TextBox
    {
        public static readonly DependencyProperty TipTextProperty =
        DependencyProperty.Register("TipText", typeof(string), typeof(TipTextBox), new PropertyMetadata(""));

        /// <summary>
        /// The colour is a string, not a Brush, so a template must convert it; its default is the
        /// example colour.
        /// </summary>
        public static readonly DependencyProperty TipColorProperty =
        DependencyProperty.Register("TipColor", typeof(string), typeof(TipTextBox), new PropertyMetadata("#C4C4C4"));

        public string TipText
        {
            get { return (string)GetValue(TipTextProperty); }
            set { SetValue(TipTextProperty, value); }
        }

        public string TipColor
        {
            get { return (string)GetValue(TipColorProperty); }
            set { SetValue(TipColorProperty, value); }
        }
    }
}
