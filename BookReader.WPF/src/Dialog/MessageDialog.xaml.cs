using System.Windows;
using System.Windows.Input;

namespace BookReader.WPF.Dialog
{
    /// <summary>
    /// MessageDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MessageDialog : Window
    {
        /// <summary>
        /// Private, so callers must use the static Show.
        /// </summary>
        private MessageDialog()
        {
            InitializeComponent();
        }

        public static void Show(string Message)
        {
            // The object initializer sets Text on the existing named TextBlock rather than
            // replacing the field.
            var messageDialog = new MessageDialog()
            {
                Message = { Text = Message }
            };
            // Blocks until closed. Both buttons only close the window, so no result is returned.
            messageDialog.ShowDialog();
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void close_btnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 确认
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Confirm_btnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be held. Calling it for another button throws
            // InvalidOperationException, so only a left press drags.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
    }
}
