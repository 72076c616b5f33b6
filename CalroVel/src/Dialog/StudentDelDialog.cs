/*
 * Asks for confirmation before a student is deleted, shown and hidden through Visibility.
 * SetMessage fills in the question, and the submit button closes the dialog only when OnSubmit
 * reports success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CalroVel.Bussiness;
using Util;
using BookReader.WPF.Dialog;

namespace CalroVel.Dialog
{
    /// <summary>
    /// StudentDelDialog.xaml 的交互逻辑
    /// </summary>
    public partial class StudentDelDialog : UserControl, DialogControl
    {

        private static NLog.Logger logger = NLog.LogManager.GetLogger("CalroVel.Dialog.StudentDelDialog");

        public StudentDelDialog()
        {
            InitializeComponent();
        }

        public void Close()
        {
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Returns the same instance so the call can be chained, e.g. SetMessage(name, id).Show().
        /// </summary>
        public StudentDelDialog SetMessage(string name, string id)
        {
            try
            {
                this.Title.Text = "确定删除" + name + "（" + id + "）同学吗？";
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            return this;
        }

        public delegate bool OnSubmitHandler();
        public OnSubmitHandler OnSubmit;
        private void Close_btnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void Show()
        {
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// With no handler, or a handler that returns false, the result is false and the dialog
        /// stays open; a return of true closes it.
        /// </summary>
        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            if(OnSubmit?.Invoke() ?? false)
            {
                Close();
            }
        }
    }
}
