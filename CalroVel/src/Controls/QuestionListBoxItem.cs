/*
 * Gives a ListBoxItem three string dependency properties, each defaulting to empty, for its style
 * to show. The wrappers only forward to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalroVel.Controls
{
    /// <summary>
    /// One row of a question list: Title over DateTime and ReplyCount.
    /// </summary>
    public class QuestionListBoxItem : ListBoxItem
    {
        /// <summary>
        /// Plain PropertyMetadata: unlike ImageButton's properties, no layout or render flag is
        /// set.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register("Title", typeof(string), typeof(QuestionListBoxItem), new PropertyMetadata(""));

        /// <summary>
        /// DateTime and ReplyCount are strings, so a caller formats the date and the count itself
        /// before setting them; nothing here converts them.
        /// </summary>
        public static readonly DependencyProperty DateTimeProperty =
        DependencyProperty.Register("DateTime", typeof(string), typeof(QuestionListBoxItem), new PropertyMetadata(""));

        public static readonly DependencyProperty ReplyCountProperty =
        DependencyProperty.Register("ReplyCount", typeof(string), typeof(QuestionListBoxItem), new PropertyMetadata(""));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string DateTime
        {
            get { return (string)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }

        public string ReplyCount
        {
            get { return (string)GetValue(ReplyCountProperty); }
            set { SetValue(ReplyCountProperty, value); }
        }
    }
}
