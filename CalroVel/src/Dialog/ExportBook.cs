/*
 * A user control that acts as a dialog by switching its own Visibility. Close uses Collapsed,
 * which also frees its layout space, unlike Hidden.
 */
using System.Windows;
using System.Windows.Controls;
using BookReader.WPF.Dialog;

namespace CalroVel.Dialog
{
    /// <summary>
    /// ExportBook.xaml 的交互逻辑
    /// </summary>
    public partial class ExportBook : UserControl, DialogControl
    {
        public ExportBook()
        {
            InitializeComponent();
        }

        public void Show()
        {
            this.Visibility = Visibility.Visible;
        }

        public void Close()
        {
            this.Visibility = Visibility.Collapsed;
        }

        private void Close_btnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
