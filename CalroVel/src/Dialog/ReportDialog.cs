/*
 * Shows a message box inside the host's layout by switching its own Visibility. Close also empties
 * the message, and the submit button passes the typed text to OnSubmit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CalroVel.Bussiness;
using Util;
using BookReader.WPF.Dialog;

namespace CalroVel.Dialog
{
    /// <summary>
    /// ReportDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ReportDialog : UserControl, DialogControl
    {
        public ReportDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clearing the message here means the next Show starts with an empty box.
        /// </summary>
        public void Close()
        {
            this.Visibility = Visibility.Collapsed;
            ClearData();
        }

        private void ClearData()
        {
            Message.Text = "";
        }

        public void Show()
        {
            this.Visibility = Visibility.Visible;
        }

        private void Close_btnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }


        /// <summary>
        /// The dialog does not close itself on submit; the subscriber decides whether to call
        /// Close.
        /// </summary>
        public delegate void OnSubmitHandler(string Message);
        public OnSubmitHandler OnSubmit;

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            OnSubmit?.Invoke(Message.Text);
        }
    }
}
