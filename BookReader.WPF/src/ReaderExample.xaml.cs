/*
 * Test window that opens PDF files in view_control, alternating between two hard-coded paths: the
 * first on load and the next on each button click. The control is configured with the screen DPI
 * before use and released when the window closes.
 */
using BookCore;
using BookCore.PDF;
using BookReader.WPF.Utils;
using BookUI.WPF.Helper;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

namespace BookReader.WPF
{
    /// <summary>
    /// Interaction logic for ReaderExample.xaml
    /// </summary>
    public partial class ReaderExample : Window
    {
        string[] books = new string[]{
            "D:/reader/uuid111/uuid111.pdf",
            "D:/reader/uuid222/uuid222.pdf"
        };
        /// <summary>
        /// Counts opens; openCount % 2 picks the path, so successive opens use index 0, 1, 0, 1.
        /// </summary>
        int openCount = 0;
        private string file_name_ = "";
        public ReaderExample()
        {
            InitializeComponent();

            // Graphics.FromHwnd(IntPtr.Zero) gives a desktop graphics context for reading the
            // system DPI, and it is disposed right after.
            Graphics g = Graphics.FromHwnd(IntPtr.Zero);
            view_control.Platform = "product";
            view_control.DpiX = (int)g.DpiX;
            view_control.DpiY = (int)g.DpiY;
            g.Dispose();
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            string name = books[openCount % 2];
            OpenPDFFile(name);
            openCount++;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (view_control != null)
            {
                view_control.Release();
                // Setting it to null makes the size handler, which checks for null, skip the
                // released control.
                view_control = null;
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string name = books[openCount % 2];
            OpenPDFFile(name);
            openCount++;
        }

        private bool OpenPDFFile(string pdf_file_name)
        {
            file_name_ = pdf_file_name;

            // Returns the viewer's result; file_name_ is recorded even when opening fails.
            if (!view_control.OpenPDF(pdf_file_name))
            {
                return false;
            }

            return true;
        }

        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (view_control != null)
            {
                view_control.UpdateControlSize();
            }
        }
    }
}
