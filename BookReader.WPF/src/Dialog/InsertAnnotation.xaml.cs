/*
 * Annotation input panel that remembers the page index and coordinates it was created for and, on
 * confirm, hands them with the typed text to OnInsertAnnotation. Blank input shows a message and
 * keeps the panel open. Confirming or closing collapses the panel and empties the text box, and a
 * counter shows how many of 1000 characters remain.
 */
using BookUI.WPF.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using Util;

namespace BookReader.WPF.Dialog
{
    public partial class InsertAnnotation : UserControl, DialogControl
    {
        public delegate void InsertAnnotationDelegate(int pageindex, int cX, int cY, String content);
        private int pageIndex;
        private int cX;
        private int cY;
        public InsertAnnotationDelegate OnInsertAnnotation;

        public InsertAnnotation(int pageindex, int cX, int cY)
        {
            this.pageIndex = pageindex;
            this.cX = cX;
            this.cY = cY;
            InitializeComponent();
        }

        public void Show()
        {
            this.Visibility = Visibility.Visible;
        }

        public void Close()
        {
            this.Visibility = Visibility.Collapsed;
            ClearData();
        }

        public void ClearData()
        {
            this.content.Text = "";
        }

        /// <summary>
        /// Text made only of whitespace counts as empty. Otherwise the trimmed text is sent, and
        /// the panel closes even when no handler is attached.
        /// </summary>
        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(content.Text))
            {
                CommonHelper.CreateMessage("请输入批注");
                return;
            }
            if (OnInsertAnnotation != null)
            {
                OnInsertAnnotation(pageIndex, cX, cY, content.Text.Trim());
            }
            this.Close();
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_btnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            // The 0 in the custom format string is replaced by the number, so 40 typed characters
            // show 960.
            tag.Text = (1000 - t.Text.Length).ToString("还可以输入0字");
        }

        private void content_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
