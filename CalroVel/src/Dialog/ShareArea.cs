/*
 * Lets the user pick books and clear them, in a draggable window whose data depends on the current
 * user's type. Init fills a panel with one checkbox per book, taken either from ListClean (type 1)
 * or from what ListResFromOtherOne returns for the user's books. The Checked and Unchecked events
 * of each checkbox keep bookSelected in step, and the clear button acts on that selection through
 * the API for the same user type. Init must run before the window is shown, and the window must be
 * shown modally because the clear button sets DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Util.Http.Entity.BookShare;
using Util.Http.Entity;
using Util.Http;
using System.Windows.Media.Animation;
using System.Windows.Media;
using CalroVel.Bussiness;
using Util.DB;
using Util.DB.Entity;
using BookReader.WPF;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using BookReader.WPF.Dialog;

namespace CalroVel.Dialog
{
    /// <summary>
    /// ShareArea.xaml 的交互逻辑
    /// </summary>
    public partial class ShareArea : Window, DialogControl
    {
        public static NLog.Logger logger = NLog.LogManager.GetLogger("ShareArea");

        /// <summary>
        /// Keys are checkbox Tags (book ids). For users who are not type 1, the value is the
        /// checkbox DataContext, which Button_Click casts back.
        /// </summary>
        private Dictionary<string, object> bookSelected = new Dictionary<string, object>();
        public ShareArea()
        {
            InitializeComponent();
            // The same user-type test also picks the data source in Init and the delete path in
            // Button_Click.
            if (DigiContext.CurrentUser.UserType == 1)
            {
                this.title.Text = "已分享书本";
            }
        }


        private void Close_btnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // When nothing is selected, a prompt appears and the window stays open with
            // DialogResult untouched.
            if (this.bookSelected == null || this.bookSelected.Count == 0)
            {
                MessageBox.Show("请选择需要清理的书本", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Only a failed type 1 delete sets this to false.
            bool cleaned = true;
            if (DigiContext.CurrentUser.UserType == 1)
            {
                foreach (var book in this.bookSelected)
                {
                    // A failed delete is logged and skipped, so the other books are still tried;
                    // the dialog then reports the failure.
                    if (!Util.Http.HttpEngine.BookShareApi.Delete(book.Key))
                    {
                        logger.Error("Util.Http.HttpEngine.BookShareApi.Delete return false");
                        cleaned = false;
                        continue;
                    }
                }
            }
            else
            {
                foreach (var book in this.bookSelected)
                {
                    // This is the KeyValuePair that Init stored as DataContext: the key is the
                    // book Uuid, and the string list is passed to RemoveRes with that book's PDF
                    // name.
                    var item = (KeyValuePair<string, List<string>>)book.Value;                    
                    BookReaderApi.RemoveRes(DigiContext.CurrentUser.UserName, DigiUtil.GetBookPDFullName(book.Key), item.Value);
                    
                }
               
            }
            // Setting DialogResult is only allowed on a window opened with ShowDialog, and it
            // closes that window.
            this.DialogResult = cleaned;
            Xceed.Wpf.Toolkit.MessageBox.Show(MainWindowNew.Instance, cleaned ? "清理成功。" : "清理失败，请稍后再试。");
            Close();
        }

        private void AllSelect_CbClick(object sender, RoutedEventArgs e)
        {
            // The Tag holds the name of the WrapPanel to act on; an empty Tag does nothing.
            string name = (sender as System.Windows.Controls.CheckBox).Tag?.ToString();
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            try
            {
                // Each box that changes state raises Checked, so Cb_Checked records it. A missing
                // panel or a child that is not a CheckBox throws and is logged, and boxes checked
                // before that stay checked.
                var items = (this.FindName(name) as WrapPanel).Children;
                foreach (var item in items)
                {
                    (item as CheckBox).IsChecked = true;
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void AllUnselect_CbClick(object sender, RoutedEventArgs e)
        {
            string name = (sender as System.Windows.Controls.CheckBox).Tag?.ToString();
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            try
            {
                var items = (this.FindName(name) as WrapPanel).Children;
                foreach (var item in items)
                {
                    (item as CheckBox).IsChecked = false;
      
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }


        public void Init()
        {

            string errmsg = "";
            // For type 1, each ListClean item gets a checkbox tagged with its BookId. If the call
            // fails, the panel stays empty and the error is only logged.
            if (DigiContext.CurrentUser.UserType == 1)
            {
                List<ShareCleanItem> bookItems = null;
                if (!HttpEngine.BookShareApi.ListClean(ref bookItems, ref errmsg))
                {
                    logger.Error("Util.Http.HttpEngine.BookShareApi.ListClean return false " + errmsg);
                    return;
                }
                foreach (var item in bookItems)
                {
                    var cb = new CheckBox();
                    cb.Content = item.BookName;
                    cb.Tag = item.BookId;
                    cb.Checked += Cb_Checked;
                    cb.Unchecked += Cb_Checked;
                    this.Resource_Item_01.Children.Add(cb);
                }
            }
            else
            {
                List<string> bookNames = new List<string>();
                PageResult<Book> pageResult = null;
                // Only page 1, with a page size of 10000, is fetched.
                if (!DBEngine.BookDao.ListByUser(DigiContext.CurrentUser.Uuid, 1, 10000, ref pageResult, ref errmsg))
                {

                    logger.Error("Util.DB.DBEngine.BookDao.ListByUser return false " + errmsg);
                    return;
                }
                if (pageResult.Records == null || pageResult.Records.Count == 0)
                {
                    logger.Error("pageResult.Records is empty");
                    return;
                }

                foreach (var book in pageResult.Records)
                {
                    bookNames.Add(DigiUtil.GetBookPDFullName(book.Uuid));
                }
                // Resources are looked up by the full PDF name of each book, but the returned keys
                // are matched against book Uuid below.
                var resDict = BookReaderApi.ListResFromOtherOne(DigiContext.CurrentUser.UserName, bookNames);
                // Keys with no matching Uuid in Records are skipped, so only the user's fetched
                // books get a checkbox.
                foreach (var kv in resDict)
                {
                    var items = pageResult.Records.Where(o => o.Uuid == kv.Key).ToList();
                    if (items == null || items.Count == 0)
                    {
                        continue;
                    }
                    var cb = new CheckBox();
                    cb.Content = items[0].BookName;
                    cb.Tag = kv.Key;
                    cb.DataContext = kv;
                    cb.Checked += Cb_Checked;
                    cb.Unchecked += Cb_Checked;
                    this.Resource_Item_01.Children.Add(cb);
                }

            }
        }

        private void Cb_Checked(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            if (cb == null)
            {
                return;
            }
            // This handler is wired to both events, so IsChecked chooses between add and remove.
            // The ContainsKey checks make repeated events add or remove nothing further.
            if (cb.IsChecked.Value)
            {
                if (!bookSelected.ContainsKey(cb.Tag.ToString()))
                {
                    this.bookSelected.Add(cb.Tag.ToString(), cb.DataContext);
                }
            }
            else
            {
                if (bookSelected.ContainsKey(cb.Tag.ToString()))
                {
                    this.bookSelected.Remove(cb.Tag.ToString());
                }
            }
        }



        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Presses that come from a Button are left to that button; any other press drags the
            // window.
            if (e.Source is Button)
            {
                return;
            }
            this.DragMove();
        }

        /// <summary>
        /// Flashes MainBody's shadow from grey to white three times at 200 ms each, 600 ms in
        /// total, and FillBehavior.Stop restores the colour afterwards. The property path needs
        /// MainBody.Effect to be a DropShadowEffect.
        /// </summary>
        public void Shake()
        {
            var shadowdEffect = new Storyboard();
            var gridColorBlink = new ColorAnimation();
            gridColorBlink.To = Color.FromRgb(255, 255, 255);
            gridColorBlink.From = Color.FromRgb(133, 132, 132);
            gridColorBlink.FillBehavior = FillBehavior.Stop;
            gridColorBlink.Duration = TimeSpan.FromMilliseconds(200);
            gridColorBlink.RepeatBehavior = new RepeatBehavior(3);
            Storyboard.SetTarget(gridColorBlink, MainBody);
            Storyboard.SetTargetProperty(gridColorBlink, new PropertyPath("(UIElement.Effect).(DropShadowEffect.Color)"));
            shadowdEffect.Children.Add(gridColorBlink);
            shadowdEffect.Begin();
        }
    }


}
