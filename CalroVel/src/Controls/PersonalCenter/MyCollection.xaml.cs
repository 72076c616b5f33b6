/*
 * Shows the signed-in user's collected questions in a list, the selected question's details and
 * its paged replies, and lets the user answer with text and up to nine pictures, reply to a reply,
 * up-vote and report. Showing the control loads the list and a selection (selQuestion and
 * selQuestionInfo), then that question's details and the first reply page; picking another
 * question or another sort resets the view and reloads. Reply rows are built in code, and their
 * buttons carry what they act on in DataContext and Tag. Remote images are not assigned directly:
 * an Image gets its URL in DataContext and is queued to a background thread, which caches the file
 * under an MD5-named path and sets Source on the UI thread. The queue (Stacks) is created by
 * StartImageQueue, called from UserControl_Loaded, and the load paths that queue images expect it
 * to exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using CalroVel.Models;
using Util;
using CalroVel.Utils;
using CalroVel.Utils.FormDataReq;
using CalroVel.Models.MyQuestionAndReply;
using GetQuestionDetail = CalroVel.Models.MyQuestionAndReply.GetQuestionDetail;
using GetMyReplyList = CalroVel.Models.MyQuestionAndReply.GetMyReplyList;
using AddRestReply = CalroVel.Models.MyQuestionAndReply.AddRestReply;
using UpsVote = CalroVel.Models.MyQuestionAndReply.UpsVote;
using static CalroVel.Models.MyCollection.GetCollectionList.Response;

namespace CalroVel.Controls.PersonalCenter
{
    /// <summary>
    /// MyCollection.xaml 的交互逻辑
    /// </summary>
    public partial class MyCollection : UserControl
    {
        /// <summary>
        /// Raised by Report_SelectionChanged when the reason "其它原因" is picked, with selQuestion,
        /// the reply id and the type "2". Other reasons are sent straight to
        /// MainWindowNew.ReportRequest instead.
        /// </summary>
        public event OnReportEventHandler OnReportEvent;
        /// <summary>
        /// Local file paths picked for the answer being written, in pick order, with no duplicates
        /// and at most nine. Each path has a thumbnail at the same index in pic_list, ahead of
        /// pic_list's last child, which ClearAnswer keeps.
        /// </summary>
        private List<string> PicList;
        /// <summary>
        /// Folder for downloaded images. Each file is named by MD5Hex of its URL, so the same URL
        /// reuses one file.
        /// </summary>
        private string ImageCachePath;
        /// <summary>
        /// Id of the selected question, or null when there is none. Reply loading, answering,
        /// question voting, sub-replies and reports all use it.
        /// </summary>
        private string selQuestion;
        /// <summary>
        /// List entry of the selected question. LoadQuestionInfo uses it when no entry is passed,
        /// and it is set to null when the list cannot be loaded or is empty.
        /// </summary>
        private Content selQuestionInfo;
        /// <summary>
        /// Zero-based index of the next reply page to request. LoadReplyList raises it only after a
        /// full page arrives, so a short last page is requested again later and only its new rows
        /// are added.
        /// </summary>
        private int replyPage;
        /// <summary>
        /// Relative resource shown in every head-portrait Image until the download queue puts the
        /// real picture in its place.
        /// </summary>
        private readonly string DEFAULT_USER_HEADPORTRAIT = "/Resources/img_head_s1.png";
        /// <summary>
        /// Floored vertical offset seen at the last downward wheel turn. It starts at -1, which a
        /// floored offset never equals, so the first downward turn never loads a page.
        /// </summary>
        private decimal offsetY = -1;

        /// <summary>
        /// Only PicList and the cache path are set up here; the image queue is created later, in
        /// UserControl_Loaded.
        /// </summary>
        public MyCollection()
        {
            InitializeComponent();
            this.PicList = new List<string>();
            this.ImageCachePath = System.IO.Path.Combine(CalroVel.Entity.GlobalData.DefaultCachePath, @"CalroVel", @"cache", @"image");
        }

        /// <summary>
        /// Opens a multi-select file dialog and adds each picked file that is not already listed,
        /// stopping at nine. Example: with 7 pictures listed and 4 new ones picked, the first 2 are
        /// added, the loop breaks, the add button is collapsed and the label reads "9/9".
        /// </summary>
        private void AddPic_btnClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.Title = "请选择图片";
            openFileDialog.Filter = "图像文件(*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.jpe;*.png|JPEG 文件交换格式(*.jpg;*.jpeg)|*.jpg;*.jpeg;*.jpe|可移植网络图形(*.png)|*.png";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && openFileDialog.FileNames != null)
            {
                foreach (var filePaht in openFileDialog.FileNames)
                {
                    // Checked before each add, so picks beyond the ninth are dropped without a
                    // message.
                    if (PicList.Count >= 9)
                    {
                        break;
                    }
                    if (!PicList.Contains(filePaht))
                    {
                        PicList.Add(filePaht);
                        Image image = new Image();
                        image.Source = new BitmapImage(new Uri(filePaht));
                        // The path in DataContext lets Image_PreviewMouseLeftButtonUp remove the
                        // same entry from PicList when the thumbnail is clicked.
                        image.DataContext = filePaht;
                        image.Width = 36;
                        image.Cursor = System.Windows.Input.Cursors.Hand;
                        image.Height = 36;
                        image.Margin = new Thickness(13, 0, 0, 0);
                        image.Stretch = Stretch.Fill;
                        image.PreviewMouseLeftButtonUp += Image_PreviewMouseLeftButtonUp;
                        // After the Add, Count - 1 is this picture's index in PicList, so the
                        // thumbnails keep the pick order and stay in front of pic_list's last
                        // child.
                        pic_list.Children.Insert(PicList.Count - 1, image);
                        if (PicList.Count >= 9)
                        {
                            addBtn.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        // In the custom format "0/9" the 0 is the digit and "/9" is copied as
                        // written: 4 gives "4/9".
                        CountLabel.Text = PicList.Count.ToString("0/9");
                    }
                }
            }
            // Also runs after a cancelled dialog; the thumbnail strip replaces the picture icon
            // whenever at least one picture is listed.
            if (PicList.Count > 0)
            {
                pic.Visibility = System.Windows.Visibility.Collapsed;
                Pic_View.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// 单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Removes a clicked thumbnail and its path. The count is now below nine, so the add
            // button comes back; when the last picture goes, the strip is hidden and the picture
            // icon shown again.
            Image image = sender as Image;
            lock (pic_list)
            {
                if (image != null)
                {
                    PicList.Remove(image.DataContext?.ToString());
                    pic_list.Children.Remove(image);
                    addBtn.Visibility = System.Windows.Visibility.Visible;
                    CountLabel.Text = PicList.Count.ToString("0/9");
                    if (PicList.Count == 0)
                    {
                        Pic_View.Visibility = System.Windows.Visibility.Collapsed;
                        pic.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the thumbnail strip; the icon path shows which state it is in.
        /// </summary>
        private void Switch_PicBar(object sender, RoutedEventArgs e)
        {
            if (Pic_View.Visibility == System.Windows.Visibility.Visible)
            {
                Pic_View.Visibility = System.Windows.Visibility.Collapsed;
                pic.NormalImagePath = "/Resources/icon_pic_normal_s1.png";
            }
            else
            {
                Pic_View.Visibility = System.Windows.Visibility.Visible;
                pic.NormalImagePath = "/Resources/icon_pic_click_s1.png";
            }
        }

        /// <summary>
        /// Toggles the answer frame of the selected question and swaps the answer button's icon to
        /// match.
        /// </summary>
        private void AskPanelSwitchClick(object sender, RoutedEventArgs e)
        {
            ImageTextButton btn = sender as ImageTextButton;
            if (questionFrame.Visibility == System.Windows.Visibility.Visible)
            {
                questionFrame.Visibility = System.Windows.Visibility.Collapsed;
                btn.NormalImagePath = "/CalroVel;component/Resources/center/icon_Answer_normal.png";
            }
            else
            {
                questionFrame.Visibility = System.Windows.Visibility.Visible;
                btn.NormalImagePath = "/CalroVel;component/Resources/center/icon_Answer_upon.png";
            }
        }

        /// <summary>
        /// Puts the detail area back to the state of a question with nothing loaded: default head
        /// portrait, empty texts, no images, a closed answer frame, an empty answer, zero votes and
        /// replies, and an empty reply list scrolled to the top.
        /// </summary>
        private void ClearData()
        {
            this.replyPage = 0;
            Asker_Image.Source = new BitmapImage(new Uri(DEFAULT_USER_HEADPORTRAIT, UriKind.Relative));
            Asker_Name.Content = "";
            Ask_Title.Content = "";
            Ask_Content.Text = "";
            QuestionImageView.Children.Clear();
            questionFrame.Visibility = System.Windows.Visibility.Collapsed;
            ClearAnswer();
            AnswerBtn.NormalImagePath = "/CalroVel;component/Resources/center/icon_Answer_normal.png";
            Ask_Upvote.NormalImagePath = "/CalroVel;component/Resources/icon_zan_normal_s1.png";
            Ask_Upvote.Content = "0";
            replyCountLabel.Content = "共0条回复";
            replay_list.Children.Clear();
            replyScrollViewer.ScrollToVerticalOffset(0);
            // When the index actually changes, SortChangeEvent runs at once and loads replies for
            // selQuestion, so the new question must already be in selQuestion when this runs.
            replySort.SelectedIndex = 0;
        }

        /// <summary>
        /// Empties the answer input: text, pictures and counter. The strip ends collapsed and the
        /// picture icon ends visible.
        /// </summary>
        private void ClearAnswer()
        {
            suggest_content.Text = "";
            pic.NormalImagePath = "/Resources/icon_pic_click_s1.png";
            Pic_View.Visibility = System.Windows.Visibility.Visible;
            // Removes every thumbnail and keeps only pic_list's last child, the one
            // AddPic_btnClick inserts in front of.
            pic_list.Children.RemoveRange(0, pic_list.Children.Count - 1);
            addBtn.Visibility = System.Windows.Visibility.Visible;
            CountLabel.Text = "0/9";
            PicList.Clear();
            Pic_View.Visibility = System.Windows.Visibility.Collapsed;
            pic.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Fetches the collection list and rebuilds question_list from it. Entries without
        /// BookQuestion are skipped. The current selection is kept if it is still in the list;
        /// otherwise the first listed entry is selected.
        /// </summary>
        private void LoadQuestionList()
        {
            question_list.Items.Clear();
            var request = new Models.MyCollection.GetCollectionList.Request();

            var collectionList = RestManager.CallRest<Models.MyCollection.GetCollectionList.Request, Models.MyCollection.GetCollectionList.Response>(request, request.RespType);
            if (collectionList != null && collectionList.Code == 200)
            {
                // The null-conditional makes a null Content compare as not greater than zero, so
                // it is handled like an empty list.
                if (collectionList.Body.Map.Content?.Count > 0)
                {
                    bool isSelected = false;
                    foreach (var question in collectionList.Body.Map.Content)
                    {
                        if (question.BookQuestion == null)
                        {
                            continue;
                        }
                        // The first usable entry becomes the selection when nothing is selected
                        // yet.
                        if (selQuestion == null)
                        {
                            selQuestion = question.QuestionId;
                            selQuestionInfo = question;
                        }

                        QuestionListBoxItem listBoxItem = new QuestionListBoxItem();
                        listBoxItem.Tag = question.QuestionId;
                        listBoxItem.DataContext = question;
                        listBoxItem.PreviewMouseLeftButtonUp += SelectQuestion_MouseUp;
                        listBoxItem.Title = $"{question.BookQuestion.BookName}  {question.BookQuestion.ChapterName}";
                        // The date shows only the first seven characters, with '-' changed to '.';
                        // a shorter string is shown unchanged.
                        if (question.BookQuestion.QuestionCreateTime.Length < 7)
                        {
                            listBoxItem.DateTime = question.BookQuestion.QuestionCreateTime;
                        }
                        else
                        {
                            listBoxItem.DateTime = (question.BookQuestion.QuestionCreateTime.Substring(0, 7)).Replace('-', '.');
                        }
                        // ReplyQuantity is formatted with "0条回复", so 5 becomes "5条回复".
                        listBoxItem.ReplyCount = question.ReplyQuantity.ToString("0条回复");
                        // Marks the entry matching the current selection; isSelected records
                        // whether it was found.
                        if (selQuestion == question.QuestionId)
                        {
                            listBoxItem.IsSelected = true;
                            isSelected = true;
                        }
                        question_list.Items.Add(listBoxItem);
                    }
                    // If the previously selected question is no longer in the list, the selection
                    // falls back to the first listed entry, or to none when nothing is listed.
                    if (!isSelected)
                    {
                        var item = question_list.Items.Count > 0 ? question_list.Items[0] as QuestionListBoxItem : null;
                        selQuestionInfo = item?.DataContext as Content;
                        selQuestion = selQuestionInfo?.QuestionId;
                        if (item != null)
                        {
                            item.IsSelected = true;
                        }
                    };
                    // Forces a layout pass before returning, so the new items and the selection
                    // are measured.
                    question_list.UpdateLayout();
                    return;
                }
            }
            // Reached on a failed call, a non-200 code or an empty list. selQuestionInfo is
            // cleared, so LoadQuestionInfo does nothing afterwards.
            selQuestionInfo = null;
        }

        /// <summary>
        /// Fetches the detail of the given entry, or of selQuestionInfo when none is given, and
        /// fills the question header. Head portrait and question pictures go through the download
        /// queue. Any exception is logged and leaves the header partly filled.
        /// </summary>
        private void LoadQuestionInfo(Models.MyCollection.GetCollectionList.Response.Content info = null)
        {
            if (info == null && selQuestionInfo == null)
            {
                // Returns when there is nothing to load, for example after LoadQuestionList found
                // no entries.
                return;
            }
            if(info == null)
            {
                info = selQuestionInfo;
            }
            try
            {
                var request = new GetQuestionDetail.Request()
                {
                    QuestionId = info.QuestionId
                };

                GetQuestionDetail.Response detail = RestManager.CallRest<GetQuestionDetail.Request, GetQuestionDetail.Response>(request, request.RespType);
                // The old pictures are removed before the response is checked, so a failed load
                // shows no pictures.
                QuestionImageView.Children.Clear();
                // Content[0] is read as the question itself; every field below takes title, text
                // and time from it.
                if (detail != null && detail.Code == 200 && detail.Body.Page.Content.Count > 0)
                {
                    if (detail.Body.Page.HeadPortrait != null)
                    {
                        // The URL goes in DataContext, the default picture is shown for now, and
                        // the queue later replaces it with the downloaded file.
                        Asker_Image.DataContext = detail.Body.Page.HeadPortrait;
                        Asker_Image.Dispatcher.Invoke((Action<Image>)((image) =>
                        {
                            image.Source = new BitmapImage(new Uri(DEFAULT_USER_HEADPORTRAIT, UriKind.Relative));
                        }), Asker_Image);
                        ImageEnStack(Asker_Image);
                    }
                    Ask_Title.Content = detail.Body.Page.Content[0].BookName + "  " + detail.Body.Page.Content[0].ChapterName;
                    Asker_Name.Content = detail.Body.Page.TerminalUserRealName;
                    Ask_Content.Text = detail.Body.Page.Content[0].QuestionContent;
                    // A null RecordNum shows as 0 votes.
                    Ask_Upvote.Content = detail.Body.Page.RecordNum ?? 0;
                    // The reply count comes from the list entry, not from the detail response.
                    replyCountLabel.Content = (info.ReplyQuantity).ToString("共0条回复");
                    Ask_TimeSpan.Text = MyMessage.GetTimeDuration(detail.Body.Page.Content[0].QuestionCreateTime);
                    // The up-voted icon is set only when CheckUps is true; otherwise the icon
                    // keeps its current path.
                    if (detail.Body.Page.CheckUps == true)
                    {
                        Ask_Upvote.NormalImagePath = "/CalroVel;component/Resources/icon_zan_upon_s1.png";
                    }
                    if (detail.Body.Page.ImgPath?.Count > 0)
                    {
                        foreach (var path in detail.Body.Page.ImgPath)
                        {
                            // Invoke runs each cell's construction synchronously on the dispatcher
                            // at Background priority, one cell per picture.
                            QuestionImageView.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                            {
                                Grid imageView = new Grid();
                                imageView.Background = new SolidColorBrush(Color.FromRgb(238, 238, 242));
                                imageView.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                imageView.VerticalAlignment = VerticalAlignment.Bottom;
                                imageView.Width = 75d;
                                imageView.Height = 75d;
                                Image image = new Image();
                                Panel.SetZIndex(image, 0);
                                image.HorizontalAlignment = HorizontalAlignment.Left;
                                image.VerticalAlignment = VerticalAlignment.Bottom;
                                image.Stretch = Stretch.Fill;
                                // The "x" tag tells LoadLocalImage to fit the picture inside its
                                // 75 by 75 cell while keeping its aspect ratio.
                                image.Tag = "x";
                                image.Width = 75d;
                                image.Height = 75d;
                                image.PreviewMouseLeftButtonUp += Image_PreviewEvent;
                                image.DataContext = path;
                                ImageEnStack(image);
                                imageView.Children.Add(image);

                                // Placeholder drawn above the picture (Z index 1); LoadLocalImage
                                // stops and removes it once the file is shown.
                                var progress = new WaitingProgress();
                                Panel.SetZIndex(progress, 1);
                                progress.HorizontalAlignment = HorizontalAlignment.Center;
                                progress.VerticalAlignment = VerticalAlignment.Center;
                                progress.Background = new SolidColorBrush(Colors.Gray);
                                progress.Width = 75;
                                progress.Height = 75;
                                imageView.Children.Add(progress);

                                QuestionImageView.Children.Add(imageView);
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Loads one page of replies for question_id, or for selQuestion when none is given, and
        /// builds their rows in replay_list. sortway "1" sends Flag and orders by vote count; any
        /// other value orders by date. IsReload false, used by wheel paging, keeps rows already
        /// shown on page 0. Returns the server's TotalElements, or 0 when there is no question or
        /// the call fails.
        /// </summary>
        private int LoadReplyList(string question_id = null, string sortway = null, bool IsReload = true)
        {
            if(question_id == null && selQuestion == null)
            {
                return 0;
            }
            if (question_id == null)
            {
                question_id = selQuestion;
            }
            var request = new GetMyReplyList.Request() { Uuid = question_id, Page = replyPage, Size = replyPageSize };
            // Flag is set only for "1", so the server gets no Flag for date order.
            if (sortway == "1")
                request.Flag = sortway;
            GetMyReplyList.Response reply_response = RestManager.CallRest<GetMyReplyList.Request, GetMyReplyList.Response>(request, request.RespType);
            if (reply_response != null && reply_response.Code == 200)
            {
                if (reply_response.Body.ReplyList?.Content != null)
                {
                    // A fresh load of the first page clears all rows before rebuilding them.
                    if (replyPage == 0 && IsReload)
                    {
                        replay_list.Children.Clear();
                    }
                    // When page 0 is already fully shown (same number of rows as the response),
                    // nothing is rebuilt and only the total is returned.
                    if (replay_list.Children.Count > 0 && replyPage == 0 && replay_list.Children.Count == reply_response.Body.ReplyList.Content.Count)
                    {
                        return reply_response.Body.ReplyList.TotalElements;
                    }
                    if (sortway != "1")
                    {
                        // Newest first by CreateTime. A missing or unparsable date counts as the
                        // oldest, so the order stays consistent.
                        reply_response.Body.ReplyList.Content.Sort(delegate (GetMyReplyList.Response.Content a, GetMyReplyList.Response.Content b)
                        {
                            DateTime dateA, dateB;
                            DateTime.TryParse(a.BookQuestionImg.CreateTime, out dateA);
                            DateTime.TryParse(b.BookQuestionImg.CreateTime, out dateB);
                            return dateB.CompareTo(dateA);
                        });
                    }
                    else
                    {
                        // Entries with missing data compare as equal to anything; the rest are
                        // ordered by Ups, highest first.
                        reply_response.Body.ReplyList.Content.Sort(delegate (GetMyReplyList.Response.Content a, GetMyReplyList.Response.Content b)
                        {
                            if (a == null || b == null || a.BookQuestionImg == null || b.BookQuestionImg == null)
                            {
                                return 0;
                            }
                            return b.BookQuestionImg.Ups.CompareTo(a.BookQuestionImg.Ups);
                        });
                    }
                    if (reply_response.Body.ReplyList.Content.Count > 0)
                    {
                        // Only a full page moves replyPage on, so a short page is fetched again at
                        // the next request.
                        if(reply_response.Body.ReplyList.Content.Count >= replyPageSize)
                        {
                            replyPage++;
                        }
                        // Starts after the rows of this page already shown. Page size 10: page 0
                        // returns 10, replyPage becomes 1, the start is 0 and 10 rows are added.
                        // Page 1 returns 4: replyPage stays 1, start is 10 - 10 = 0, 4 rows are
                        // added. Page 1 again with 6: start is 14 - 10 = 4, so rows 4 and 5 are
                        // added.
                        for (int i = replay_list.Children.Count - replyPageSize * replyPage >= 0? replay_list.Children.Count - replyPageSize * replyPage : 0; i < reply_response.Body.ReplyList.Content.Count; i++)
                        {
                            var reply = reply_response.Body.ReplyList.Content[i];
                            #region 基本布局
                            var reply_stackpanel = new StackPanel();
                            reply_stackpanel.Orientation = Orientation.Vertical;
                            Grid grid = new Grid();
                            reply_stackpanel.Children.Add(grid);
                            //头像 老师 时间
                            StackPanel top_panel = new StackPanel();
                            top_panel.Orientation = Orientation.Horizontal;
                            top_panel.HorizontalAlignment = HorizontalAlignment.Left;
                            grid.Children.Add(top_panel);
                            //头像
                            Image image = new Image();
                            image.Stretch = Stretch.Uniform;
                            image.Width = 36;
                            image.Height = 36;
                            // clipGeometry from ReplayBody's resources shapes the 36 by 36 head
                            // portrait.
                            image.Clip = this.ReplayBody.FindResource("clipGeometry") as GeometryGroup;
                            // A reply without a head portrait URL gets the default picture at once
                            // and is not queued.
                            if (reply.BookQuestionImg.TerminalUser.HeadPortrait == null)
                            {
                                image.Source = new BitmapImage(new Uri(DEFAULT_USER_HEADPORTRAIT, UriKind.Relative));
                            }
                            else
                            {
                                image.DataContext = reply.BookQuestionImg.TerminalUser.HeadPortrait;
                                // BeginInvoke sets the default picture asynchronously; the queued
                                // download replaces it when done.
                                image.Dispatcher.BeginInvoke((Action<Image>)((headImage) =>
                                {
                                    headImage.Source = new BitmapImage(new Uri(DEFAULT_USER_HEADPORTRAIT, UriKind.Relative));
                                }), image);
                                ImageEnStack(image);
                            }
                            top_panel.Children.Add(image);
                            //老师名称
                            Label label = new Label();
                            label.VerticalContentAlignment = VerticalAlignment.Center;
                            label.Padding = new Thickness();
                            label.Foreground = new SolidColorBrush(Color.FromRgb(88, 87, 88));
                            label.Margin = new Thickness(8, 0, 7, 0);
                            label.FontSize = 14.5;
                            label.Content = reply.BookQuestionImg.TerminalUser.RealName;
                            top_panel.Children.Add(label);
                            Image v_icon = new Image();
                            v_icon.Stretch = Stretch.Fill;
                            v_icon.Width = 20;
                            v_icon.Height = 20;
                            v_icon.Clip = this.ReplayBody.FindResource("clipGeometry2") as GeometryGroup;
                            v_icon.Margin = new Thickness(0, 6, 0, 0);
                            v_icon.Source = new BitmapImage(new Uri("/Resources/center/img_da.png", UriKind.Relative));
                            top_panel.Children.Add(v_icon);
                            //时间
                            TextBlock time_text = new TextBlock();
                            time_text.HorizontalAlignment = HorizontalAlignment.Right;
                            time_text.VerticalAlignment = VerticalAlignment.Center;
                            time_text.Foreground = new SolidColorBrush(Color.FromRgb(205, 205, 205));
                            time_text.FontSize = 13;
                            time_text.Text = MyMessage.GetTimeDuration(reply.BookQuestionImg.CreateTime);
                            grid.Children.Add(time_text);
                            // The row is added before it is filled in. Its index in replay_list is
                            // what ReplyUpvote divides by the page size to find the row's page.
                            replay_list.Children.Add(reply_stackpanel);
                            #endregion
                            #region 回复内容
                            StackPanel replyview = new StackPanel();
                            replyview.Margin = new Thickness(44, 0, 0, 0);
                            replyview.Orientation = Orientation.Vertical;
                            reply_stackpanel.Children.Add(replyview);
                            //回答内容
                            if (reply.BookQuestionImg.ReplyContent != null)
                            {
                                TextBlock reply_text = new TextBlock();
                                reply_text.Margin = new Thickness(0, 10, 0, 0);
                                reply_text.Foreground = new SolidColorBrush(Color.FromRgb(88, 87, 88));
                                reply_text.TextWrapping = TextWrapping.Wrap;
                                reply_text.FontSize = 12.5;
                                reply_text.LineHeight = 23;
                                reply_text.Text = reply.BookQuestionImg.ReplyContent;
                                replyview.Children.Add(reply_text);
                            }
                            // ItemWidth 90 in a 270-wide panel puts three pictures in each row of
                            // the wrap.
                            if (reply.ImgPath != null && reply.ImgPath.Count > 0)
                            {
                                WrapPanel panel = new WrapPanel();
                                panel.ItemWidth = 90;
                                panel.Width = 270;
                                panel.ItemHeight = 90;
                                panel.HorizontalAlignment = HorizontalAlignment.Left;
                                replyview.Children.Add(panel);
                                foreach (var path in reply.ImgPath)
                                {
                                    // BeginInvoke at Background priority, so these cells are added
                                    // after LoadReplyList has returned.
                                    panel.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action<WrapPanel>((wrapPanel) =>
                                    {
                                        Grid imageView = new Grid();
                                        imageView.Background = new SolidColorBrush(Color.FromRgb(238, 238, 242));
                                        imageView.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                        imageView.VerticalAlignment = VerticalAlignment.Bottom;
                                        imageView.Width = 75d;
                                        imageView.Height = 75d;
                                        Image replyImage = new Image();
                                        Panel.SetZIndex(replyImage, 0);
                                        replyImage.HorizontalAlignment = HorizontalAlignment.Left;
                                        replyImage.VerticalAlignment = VerticalAlignment.Bottom;
                                        replyImage.Stretch = Stretch.Fill;
                                        replyImage.Tag = "x";
                                        replyImage.Width = 75d;
                                        replyImage.Height = 75d;
                                        replyImage.PreviewMouseLeftButtonUp += Image_PreviewEvent;
                                        replyImage.DataContext = path;
                                        ImageEnStack(replyImage);
                                        imageView.Children.Add(replyImage);

                                        var progress = new WaitingProgress();
                                        Panel.SetZIndex(progress, 1);
                                        progress.HorizontalAlignment = HorizontalAlignment.Center;
                                        progress.VerticalAlignment = VerticalAlignment.Center;
                                        progress.Background = new SolidColorBrush(Colors.Gray);
                                        progress.Width = 75;
                                        progress.Height = 75;
                                        imageView.Children.Add(progress);


                                        wrapPanel.Children.Add(imageView);
                                    }), panel);
                                }
                            }
                            #endregion
                            #region 分割线
                            // top_line holds the reply's sub-replies and is collapsed when there
                            // are none. ReplyPanel keeps a reference to it in DataContext, so
                            // SecondReplyBtn_Click can show it and append to it.
                            Border top_line = new Border();
                            top_line.Background = new SolidColorBrush(Color.FromRgb(243, 243, 244));
                            top_line.Padding = new Thickness(14);
                            top_line.Margin = new Thickness(0, 13, 0, 0);
                            replyview.Children.Add(top_line);
                            StackPanel rest_reply = new StackPanel();
                            rest_reply.Orientation = Orientation.Vertical;
                            top_line.Child = rest_reply;
                            if (reply.RestReply != null && reply.RestReply.Count > 0)
                            {
                                foreach (var theReply in reply.RestReply)
                                {
                                    Grid reply_grid = new Grid();
                                    reply_grid.HorizontalAlignment = HorizontalAlignment.Left;
                                    reply_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                                    reply_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                                    rest_reply.Children.Add(reply_grid);

                                    TextBlock reple_name = new TextBlock();
                                    Grid.SetColumn(reple_name, 0);
                                    reple_name.Foreground = new SolidColorBrush(Color.FromRgb(88, 87, 88));
                                    reple_name.FontSize = 14;
                                    // A null TerminalUser shows only the "：" separator.
                                    reple_name.Text = theReply.TerminalUser?.RealName + "：";
                                    reply_grid.Children.Add(reple_name);

                                    StackPanel rest_panel = new StackPanel();
                                    rest_panel.Orientation = Orientation.Vertical;
                                    Grid.SetColumn(rest_panel, 1);
                                    reply_grid.Children.Add(rest_panel);

                                    TextBlock rest_reply_text = new TextBlock();
                                    rest_reply_text.Foreground = new SolidColorBrush(Color.FromRgb(157, 157, 158));
                                    rest_reply_text.TextWrapping = TextWrapping.Wrap;
                                    rest_reply_text.FontSize = 14;
                                    rest_reply_text.Text = theReply.ReplyContent;
                                    rest_panel.Children.Add(rest_reply_text);
                                }
                            }
                            else
                            {
                                top_line.Visibility = Visibility.Collapsed;
                            }
                            #endregion
                            #region 按扭区域
                            var ReplyButtonGrid = new Grid();
                            ReplyButtonGrid.Margin = new Thickness(0, 13, 0, 0);
                            replyview.Children.Add(ReplyButtonGrid);

                            var ReplyStackPanel = new StackPanel();
                            ReplyStackPanel.HorizontalAlignment = HorizontalAlignment.Right;
                            ReplyStackPanel.Orientation = Orientation.Horizontal;
                            ReplyButtonGrid.Children.Add(ReplyStackPanel);

                            // The label goes in as the first child of the button row, so that row
                            // has 4 children with it and 3 without; ReplyUpvote relies on those
                            // counts.
                            if (reply.BookQuestionImg.IsTeacherUp == true && reply.BookQuestionImg.Ups > 0)
                            {
                                TextBlock ButtonUp = new TextBlock
                                {
                                    Text = "老师点赞",
                                    Margin = new Thickness(0, 3, 10, 0),
                                    FontSize = 12,
                                    Foreground = new SolidColorBrush(Color.FromRgb(48, 152, 63))
                                };
                                ReplyStackPanel.Children.Add(ButtonUp);
                            }
                            // The reply id becomes Tag and DataContext of the report, vote and
                            // reply-input controls below, which read it back when clicked.
                            var userOperationId = reply.UserCheck.ReplyId;
                            // ImageSize 0 gives a text-only button. Its DataContext is set to the
                            // hidden combo box it opens.
                            var ReportButton = new ImageTextButton
                            {
                                Margin = new Thickness(0, 0, 20, 0),
                                Style = FindResource("ImageTextButton") as Style,
                                Foreground = new SolidColorBrush(Color.FromRgb(205, 205, 205)),
                                FontSize = 12,
                                ImageSize = 0,
                                Tag = userOperationId,
                                Content = "举报"
                            };
                            ReportButton.Click += Report_Click;
                            var ReportGrid = new Grid();
                            // The grid and the combo box have zero width, so only the drop-down
                            // list shows, opened by Report_Click.
                            ReportGrid.Width = 0;
                            ReportGrid.HorizontalAlignment = HorizontalAlignment.Right;
                            var ReportComboBox = new ComboBox();
                            ReportComboBox.SelectionChanged += Report_SelectionChanged;
                            ReportComboBox.Width = 0;
                            ReportComboBox.DataContext = userOperationId;
                            ReportGrid.Margin = new Thickness(0, 0, 180, 0);
                            ReportComboBox.Style = FindResource("SelectStyle") as Style;
                            // The hidden first item is the resting selection.
                            // Report_SelectionChanged ignores index 0 and returns to it, so
                            // picking the same reason again still raises a change.
                            ReportComboBox.Items.Add(new ComboBoxItem() { Content = "举报", Visibility = Visibility.Collapsed });
                            ReportComboBox.Items.Add(new ComboBoxItem() { Content = "恶意人身攻击" });
                            ReportComboBox.Items.Add(new ComboBoxItem() { Content = "色情、低俗或有害内容" });
                            ReportComboBox.Items.Add(new ComboBoxItem() { Content = "反动言论" });
                            ReportComboBox.Items.Add(new ComboBoxItem() { Content = "其它原因" });
                            ReportButton.DataContext = ReportComboBox;
                            ReplyStackPanel.Children.Add(ReportButton);
                            ReplyButtonGrid.Children.Add(ReportGrid);
                            ReportGrid.Children.Add(ReportComboBox);

                            var ReplyButton = new ImageTextButton();
                            ReplyButton.Margin = new Thickness(0, 0, 10, 0);
                            ReplyButton.Style = this.FindResource("ImageTextButton") as Style;
                            ReplyButton.Foreground = new SolidColorBrush(Color.FromRgb(205, 205, 205));
                            ReplyButton.FontSize = 12;
                            ReplyButton.NormalImagePath = "/CalroVel;component/Resources/icon_huifu_normal_s1.png";
                            ReplyButton.HoverImagePath = "/CalroVel;component/Resources/icon_huifu_over_s1.png";
                            ReplyButton.PressImagePath = "/CalroVel;component/Resources/icon_huifu_upon_s1.png";
                            ReplyButton.Click += Reply_Click;
                            ReplyButton.ImageSize = 20;
                            ReplyButton.Content = "";
                            ReplyStackPanel.Children.Add(ReplyButton);

                            var UpVoteButton = new ImageTextButton();
                            UpVoteButton.Style = this.FindResource("ImageTextButton") as Style;
                            UpVoteButton.Foreground = new SolidColorBrush(Color.FromRgb(205, 205, 205));
                            UpVoteButton.FontSize = 12;
                            if (reply.UserCheck.CheckUps)
                            {
                                UpVoteButton.NormalImagePath = "/CalroVel;component/Resources/icon_zan_upon_s1.png";
                            }
                            else
                            {
                                UpVoteButton.NormalImagePath = "/CalroVel;component/Resources/icon_zan_normal_s1.png";
                            }
                            UpVoteButton.HoverImagePath = "/CalroVel;component/Resources/icon_zan_over_s1.png";
                            UpVoteButton.PressImagePath = "/CalroVel;component/Resources/icon_zan_upon_s1.png";
                            UpVoteButton.ImageSize = 20;
                            UpVoteButton.DataContext = userOperationId;
                            // The vote button carries the question id in Tag and the reply id in
                            // DataContext for ReplyUpvote.
                            UpVoteButton.Tag = question_id;
                            UpVoteButton.Click += ReplyUpvote;
                            UpVoteButton.Content = reply.BookQuestionImg.Ups;
                            ReplyStackPanel.Children.Add(UpVoteButton);
                            #endregion
                            // Reply input for this reply, collapsed at first. ReplyButton toggles
                            // it, and its DataContext points to the sub-reply border.
                            var ReplyPanel = new StackPanel
                            {
                                Margin = new Thickness(0, 8, 0, 0),
                                Visibility = Visibility.Collapsed,
                                Orientation = Orientation.Vertical,
                                DataContext = top_line
                            };
                            replyview.Children.Add(ReplyPanel);

                            var textBorder = new Border();
                            textBorder.Padding = new Thickness(8, 10, 8, 10);
                            textBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(196, 196, 196));
                            textBorder.BorderThickness = new Thickness(1);
                            textBorder.CornerRadius = new CornerRadius(1);
                            ReplyPanel.Children.Add(textBorder);

                            // The reply id in DataContext is sent as ReplyId by
                            // SecondReplyBtn_Click.
                            var textBox = new TipTextBox
                            {
                                Foreground = new SolidColorBrush(Color.FromRgb(88, 87, 88)),
                                TipColor = "#C4C4C4",
                                MaxLength = 10000,
                                AcceptsReturn = true,
                                TextWrapping = TextWrapping.Wrap,
                                MinHeight = 60,
                                TipText = "请输入你的回复",
                                DataContext = userOperationId
                            };
                            textBorder.Child = textBox;

                            var ButtonGrid = new Grid();
                            ReplyPanel.Children.Add(ButtonGrid);

                            var ReplyBtn = new System.Windows.Controls.Button();
                            ReplyBtn.Cursor = System.Windows.Input.Cursors.Hand;
                            ReplyBtn.BorderBrush = new SolidColorBrush(Color.FromRgb(216, 216, 216));
                            ReplyBtn.Margin = new Thickness(0, 8, 0, 0);
                            ReplyBtn.HorizontalAlignment = HorizontalAlignment.Right;
                            ReplyBtn.FocusVisualStyle = null;
                            ReplyBtn.Content = "回复";
                            ReplyBtn.Style = this.FindResource("GrayButton") as Style;
                            ReplyBtn.BorderThickness = new Thickness(1);
                            ReplyBtn.FontSize = 14;
                            ReplyBtn.Width = 88;
                            ReplyBtn.Height = 30;
                            ReplyBtn.Click += SecondReplyBtn_Click;
                            // The submit button finds its text box through DataContext.
                            ReplyBtn.DataContext = textBox;
                            ButtonGrid.Children.Add(ReplyBtn);

                            // Set once the panel is complete; Reply_Click reads it to toggle the
                            // panel.
                            ReplyButton.DataContext = ReplyPanel;
                            #region 分割线
                            System.Windows.Shapes.Line underline = new System.Windows.Shapes.Line();
                            underline.Fill = new SolidColorBrush(Color.FromRgb(216, 216, 216));
                            underline.Stroke = new SolidColorBrush(Color.FromRgb(216, 216, 216));
                            underline.Margin = new Thickness(0, 16, 0, 10);
                            underline.Height = 1;
                            underline.X1 = 0;
                            underline.Y1 = 0;
                            underline.X2 = 670;
                            underline.Y2 = 0;
                            reply_stackpanel.Children.Add(underline);
                            #endregion
                        }
                    }
                    else if (replyPage == 0)
                    {
                        replay_list.Children.Clear();
                        replay_list.Children.Add(new TextBlock() { Text = "暂无回复" });
                    }
                    return reply_response.Body.ReplyList.TotalElements;
                }
            }
            return 0;
        }

        /// <summary>
        /// Opens the popup viewer with the clicked picture at full resolution. The file is reloaded
        /// from its UriSource without the 75-pixel decode limit. Nothing happens until the queue
        /// has given the Image a BitmapImage.
        /// </summary>
        private void Image_PreviewEvent(object sender, MouseButtonEventArgs e)
        {
            Image image;
            if ((image = sender as Image) != null)
            {
                BitmapImage source;
                if ((source = image.Source as BitmapImage) != null)
                {
                    try
                    {
                        BitmapImage imageCopy = new BitmapImage();
                        imageCopy.BeginInit();
                        imageCopy.UriSource = new Uri(source.UriSource.AbsoluteUri);
                        imageCopy.EndInit();
                        ImageLook.Source = imageCopy;
                        double imageWidth, imageHeight;
                        // Larger pictures are scaled to fit the control and keep their aspect
                        // ratio. Example: 2000x1000 in 800x600 gives width 800 and height 1000 *
                        // 800 / 2000 = 400. Pictures that fit are shown at pixel size.
                        if (imageCopy.PixelHeight > RenderSize.Height || imageCopy.PixelWidth > RenderSize.Width)
                        {
                            if (imageCopy.PixelHeight > imageCopy.PixelWidth)
                            {
                                imageHeight = RenderSize.Height;
                                imageWidth = imageCopy.PixelWidth * RenderSize.Height / imageCopy.PixelHeight;
                                // A tall picture that is still too wide after fitting the height
                                // is scaled again to the width, so both sides fit.
                                if (imageWidth > RenderSize.Width)
                                {
                                    imageHeight = imageHeight * RenderSize.Width / imageWidth;
                                    imageWidth = RenderSize.Width;
                                }
                            }
                            else
                            {
                                imageWidth = RenderSize.Width;
                                imageHeight = imageCopy.PixelHeight * RenderSize.Width / imageCopy.PixelWidth;
                                if (imageHeight > RenderSize.Height)
                                {
                                    imageWidth = imageWidth * RenderSize.Height / imageHeight;
                                    imageHeight = RenderSize.Height;
                                }
                            }
                        }
                        else
                        {
                            imageWidth = imageCopy.PixelWidth;
                            imageHeight = imageCopy.PixelHeight;
                        }
                        ImageLook.Width = imageWidth;
                        ImageLook.Height = imageHeight;
                        ImageGrid.Width = RenderSize.Width;
                        ImageGrid.Height = RenderSize.Height;
                        ImageViewer.IsOpen = true;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a report reason picked from a reply's hidden combo box; the reply id comes from
        /// the box's DataContext. The selection goes back to the hidden item before reporting, and
        /// the change event this raises again is ignored because its index is 0.
        /// </summary>
        private void Report_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            ComboBox ComboBox = sender as ComboBox;
            if (ComboBox != null)
            {
                try
                {
                    if (ComboBox.SelectedItem != null && ComboBox.SelectedIndex != 0)
                    {
                        string reply_id = ComboBox.DataContext?.ToString();
                        string text = (ComboBox.SelectedItem as ComboBoxItem).Content?.ToString() ?? "";
                        // The text is read first, since resetting the index changes SelectedItem.
                        ComboBox.SelectedIndex = 0;
                        if (text == "其它原因")
                        {
                            OnReportEvent?.Invoke(selQuestion, reply_id, "2");
                        }
                        else
                        {
                            // Reasons other than "其它原因" are reported with their text as the reason
                            // and confirmed with a message box.
                            MainWindowNew.ReportRequest(selQuestion, reply_id, text, "2");
                            MessageBox.Show(MainWindowNew.Instance, "已举报", "系统提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Sends a sub-reply to the reply whose id is in the text box's DataContext. On code 200
        /// the text is cleared and a row with the current user's name is appended locally, without
        /// reloading the list. Only an empty string is rejected; a failure is logged.
        /// </summary>
        private void SecondReplyBtn_Click(object sender, RoutedEventArgs e)
        {
            Button SecondReplyButton = sender as Button;
            if (SecondReplyButton == null)
            {
                return;
            }
            TipTextBox SecondReplyTextBox = SecondReplyButton.DataContext as TipTextBox;
            if (SecondReplyTextBox == null)
            {
                return;
            }
            string txt = SecondReplyTextBox.Text;
            if (txt == "")
            {
                MessageBox.Show("请输入你的回复");
                return;
            }
            try
            {
                AddRestReply.Request request = new AddRestReply.Request
                {
                    QuestionId = selQuestion,
                    ReplyId = SecondReplyTextBox.DataContext?.ToString(),
                    ReplyContent = txt
                };
                AddRestReply.Response response = RestManager.CallRest<AddRestReply.Request, AddRestReply.Response>(request, request.RespType);
                if (response != null && response.Code == 200)
                {
                    SecondReplyTextBox.Text = "";
                    // Walks text box -> border -> ReplyPanel, whose DataContext is the sub-reply
                    // border made in LoadReplyList, and shows it when this is the first sub-reply.
                    var replyListBorder = ((SecondReplyTextBox.Parent as Border).Parent as StackPanel).DataContext as Border;
                    if (replyListBorder.Visibility != Visibility.Visible)
                    {
                        replyListBorder.Visibility = Visibility.Visible;
                    }
                    var replyListStackPanel = replyListBorder.Child as StackPanel;
                    Grid grid = new Grid();
                    grid.HorizontalAlignment = HorizontalAlignment.Left;
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    replyListStackPanel.Children.Add(grid);

                    TextBlock reple_name = new TextBlock();
                    Grid.SetColumn(reple_name, 0);
                    reple_name.Foreground = new SolidColorBrush(Color.FromRgb(88, 87, 88));
                    reple_name.FontSize = 14;
                    reple_name.Text = CalroVel.Entity.GlobalData.UserInfo?.Name + "：";
                    grid.Children.Add(reple_name);

                    StackPanel rest_panel = new StackPanel();
                    rest_panel.Orientation = Orientation.Vertical;
                    Grid.SetColumn(rest_panel, 1);
                    grid.Children.Add(rest_panel);

                    TextBlock rest_reply_text = new TextBlock();
                    rest_reply_text.Foreground = new SolidColorBrush(Color.FromRgb(157, 157, 158));
                    rest_reply_text.TextWrapping = TextWrapping.Wrap;
                    rest_reply_text.FontSize = 14;
                    rest_reply_text.Text = txt;
                    rest_panel.Children.Add(rest_reply_text);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Shows or hides the reply input panel stored in the button's DataContext; the icon path
        /// shows which state it is in.
        /// </summary>
        private void Reply_Click(object sender, RoutedEventArgs e)
        {
            ImageTextButton ReplyButton = sender as ImageTextButton;
            if (ReplyButton == null)
            {
                return;
            }
            StackPanel ReplyPanel = ReplyButton.DataContext as StackPanel;
            if (ReplyPanel == null)
            {
                return;
            }
            if (ReplyPanel.Visibility == Visibility.Collapsed)
            {
                ReplyPanel.Visibility = Visibility.Visible;
                ReplyButton.NormalImagePath = "/CalroVel;component/Resources/icon_huifu_upon_s1.png";
            }
            else
            {
                ReplyPanel.Visibility = Visibility.Collapsed;
                ReplyButton.NormalImagePath = "/CalroVel;component/Resources/icon_huifu_normal_s1.png";
            }
        }


        /// <summary>
        /// 申诉
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Report_Click(object sender, RoutedEventArgs e)
        {
            // Opens the drop-down of the combo box stored in the button's DataContext; picking
            // from it goes to Report_SelectionChanged.
            ImageTextButton ReportButton = sender as ImageTextButton;
            if (ReportButton != null)
            {
                try
                {
                    ComboBox box = ReportButton.DataContext as ComboBox;
                    box.IsDropDownOpen = true;
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
        }

        #region 我的收藏
        /// <summary>
        /// Reacts when the control becomes visible, using the control's own Visibility. At
        /// Background priority it reloads the question list, shows either the body or the empty
        /// view, then loads the selection's details and its first reply page.
        /// </summary>
        private void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Visibility == Visibility.Visible)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    LoadQuestionList();

                    if (question_list.Items?.Count > 0)
                    {
                        if (ReplayBody.Visibility != Visibility.Visible)
                        {
                            this.ReplayBody.Visibility = Visibility.Visible;
                        }
                        Body.Visibility = Visibility.Visible;
                        EmptyDataView.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        if (ReplayBody.Visibility != Visibility.Collapsed)
                        {
                            this.ReplayBody.Visibility = Visibility.Collapsed;
                        }
                        Body.Visibility = Visibility.Collapsed;
                        EmptyDataView.Visibility = Visibility.Visible;
                    }
                    LoadQuestionInfo();
                    replyPage = 0;
                    // No sort argument is given, so this load orders replies by date.
                    LoadReplyList();
                }));
            }
        }

        /// <summary>
        /// Makes the clicked list item the selected question and rebuilds the detail area and reply
        /// list for it.
        /// </summary>
        private void SelectQuestion_MouseUp(object sender, RoutedEventArgs e)
        {
            var item = sender as QuestionListBoxItem;
            selQuestionInfo = item.DataContext as Models.MyCollection.GetCollectionList.Response.Content;
            if (selQuestionInfo != null)
            {
                // Set before ClearData, whose sort reset can load the selected question's replies.
                selQuestion = selQuestionInfo.QuestionId;
                this.ClearData();
                // Drops queued downloads left in the queue, before the new question queues its own.
                ClearStack();
                LoadQuestionInfo();
                // ClearData's sort reset may have paged the replies already.
                replyPage = 0;
                LoadReplyList();
                if (ReplayBody.Visibility != Visibility.Visible)
                {
                    this.ReplayBody.Visibility = Visibility.Visible;
                };
            }
        }

        /// <summary>
        /// Posts the answer as a multipart form: questionId, replyContent and one "files" part per
        /// picked picture, with 20000 as the timeout. Text or at least one picture is required. On
        /// code 200 the answer frame closes, the input is emptied, replies reload from page 0 and
        /// both counts are updated.
        /// </summary>
        private void AnswerBtnClick(object sender, RoutedEventArgs e)
        {
            var answer = suggest_content.Text;

            if (string.IsNullOrEmpty(answer) && PicList.Count <= 0)
            {
                MessageBox.Show("请输入你的回答");
                return;
            }
            try
            {
                string requestUri = $"{RestManager.ApplicationConfig.Host}/api/v1/myQuestionAndReply/newAddQuestionReply";
                FormData formData = new FormData();
                formData.Add("questionId", selQuestion);
                formData.Add("replyContent", answer);
                PicList.ForEach(uri => formData.AddFile("files", uri));
                var resp = formData.PostForm(requestUri, null, null, null, 20000);
                if (resp != null && resp.Code == 200)
                {
                    questionFrame.Visibility = Visibility.Collapsed;
                    AnswerBtn.NormalImagePath = "/CalroVel;component/Resources/center/icon_Answer_normal.png";
                    this.ClearAnswer();
                    replyPage = 0;
                    var count = this.LoadReplyList();

                    // The returned total updates the label, for example 12 gives "共12条回复".
                    replyCountLabel.Content = count.ToString("共0条回复");
                    var item = question_list.SelectedItem as QuestionListBoxItem;
                    if (item != null)
                    {
                        // The list item's count is updated only if the selected item is still the
                        // answered question.
                        if (item.Tag?.ToString() == selQuestion)
                        {
                            item.ReplyCount = count.ToString("0条回复");
                        }
                    }
                }
                else
                {
                    MessageBox.Show("提交回答失败，请稍后再试");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 消息列表窗口加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded comes again when the control is put back in the tree; one thread serves it.
            if (Stacks == null)
            {
                // Stacks stays null until the first Loaded, so only one download thread is
                // started.
                this.StartImageQueue();
            }
            // Can raise SortChangeEvent, which loads replies when a question is already selected.
            replySort.SelectedIndex = 0;
        }

        /// <summary>
        /// Rows per reply page; it is used both as the request Size and to find the page of a row
        /// in ReplyUpvote.
        /// </summary>
        private static readonly int replyPageSize = 10;

        /// <summary>
        /// 问题点赞
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QuestionUpvote(object sender, RoutedEventArgs e)
        {
            try
            {
                var request = new UpsVote.Request()
                {
                    QuestionId = selQuestion,
                    UpsType = 1
                };
                UpsVote.Response response = RestManager.CallRest<UpsVote.Request, UpsVote.Response>(request, request.RespType);
                if (response != null && response.Code == 200)
                {
                    // A count that cannot be parsed reads as 0.
                    int.TryParse(Ask_Upvote.Content?.ToString(), out int count);
                    Ask_Upvote.Content = response.Body.UpsNum;
                    if (count > response.Body.UpsNum)
                    {
                        Ask_Upvote.NormalImagePath = "/CalroVel;component/Resources/icon_zan_normal_s1.png";
                    }
                    else if (count < response.Body.UpsNum)
                    {
                        Ask_Upvote.NormalImagePath = "/CalroVel;component/Resources/icon_zan_upon_s1.png";
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 回答点赞
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReplyUpvote(object sender, RoutedEventArgs e)
        {
            try
            {
                var imageButton = sender as ImageTextButton;
                string questionId = imageButton.Tag?.ToString();
                string id = imageButton.DataContext?.ToString();
                var request = new UpsVote.Request()
                {
                    ReplyId = id,
                    UpsType = 2
                };
                UpsVote.Response response = RestManager.CallRest<UpsVote.Request, UpsVote.Response>(request, request.RespType);
                if (response != null && response.Code == 200)
                {
                    imageButton.Content = response.Body.UpsMap.UpsNum;
                    if (response.Body.UpsMap.UpsFlag)
                    {
                        imageButton.NormalImagePath = "/CalroVel;component/Resources/icon_zan_upon_s1.png";
                    }
                    else
                    {
                        imageButton.NormalImagePath = "/CalroVel;component/Resources/icon_zan_normal_s1.png";
                    }
                }
                // This check runs whether or not the vote call succeeded.
                if (!string.IsNullOrEmpty(questionId))
                {
                    StackPanel panel;
                    // The button's parent is the button row; the deferred work finds the row from
                    // it.
                    if ((panel = imageButton.Parent as StackPanel) != null)
                        this.Dispatcher.BeginInvoke(new Action<string, string, StackPanel>((questionUuid, replyId, p) =>
                        {
                            try
                            {
                                // The page the reply's row came from: the row (button row, its
                                // grid, the reply view, the row) sits at index / page size.
                                int page = replay_list.Children.IndexOf(((p.Parent as FrameworkElement).Parent as FrameworkElement).Parent as UIElement) / replyPageSize;
                                var replyRequest = new GetMyReplyList.Request() { Uuid = questionUuid, Page = page, Size = replyPageSize };
                                GetMyReplyList.Response replyResponse = RestManager.CallRest<GetMyReplyList.Request, GetMyReplyList.Response>(replyRequest, replyRequest.RespType);
                                if (replyResponse != null && replyResponse.Code == 200)
                                {
                                    if (replyResponse.Body.ReplyList?.Content != null)
                                    {
                                        // Matched by ReplyId on the page fetched for its row.
                                        var item = replyResponse.Body.ReplyList.Content.Find(new Predicate<GetMyReplyList.Response.Content>(r => r.UserCheck?.ReplyId == replyId));
                                        if (item != null)
                                        {
                                            // The button row holds 3 children without the label
                                            // (report, reply, vote) and 4 with it at index 0, so
                                            // the count shows whether the label is present.
                                            // Example: a row at index 23 of replay_list was on
                                            // page 23 / 10 = 2.
                                            var index = p.Children.Count;
                                            if (item.BookQuestionImg.IsTeacherUp == true && item.BookQuestionImg.Ups > 0)
                                            {
                                                if (index == 3)
                                                {
                                                    TextBlock ButtonUp = new TextBlock
                                                    {
                                                        Text = "老师点赞",
                                                        Margin = new Thickness(0, 3, 10, 0),
                                                        FontSize = 12,
                                                        Foreground = new SolidColorBrush(Color.FromRgb(48, 152, 63))
                                                    };
                                                    p.Children.Insert(0, ButtonUp);
                                                }
                                            }
                                            else if (index == 4)
                                            {
                                                p.Children.RemoveAt(0);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex);
                            }
                        }), questionId, id, panel);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// On a downward wheel turn, a floored offset equal to the last one means the viewer did
        /// not move, for example 830.4 and then 830.7 both give 830. That is taken as the end of
        /// the list, and the next reply page is loaded with the current sort and without clearing.
        /// </summary>
        private void replyViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta < 0)
            {
                var scrollViewer = sender as ScrollViewer;
                var offYOld = offsetY;
                offsetY = Math.Floor((decimal)scrollViewer.VerticalOffset);

                if (offYOld == offsetY)
                {
                    LoadReplyList(null, (replySort.SelectedItem as ComboBoxItem)?.Tag?.ToString(), false);
                }
            }
        }

        /// <summary>
        /// A new sort clears queued downloads and reloads replies from page 0 with the item's Tag
        /// as the sort; "1" orders by votes.
        /// </summary>
        private void SortChangeEvent(object sender, SelectionChangedEventArgs e)
        {
            var item = replySort.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                ClearStack();
                string sort = item.Tag?.ToString();
                replyPage = 0;
                LoadReplyList(null, sort);
            }
        }

        /// <summary>
        /// Closes the picture viewer opened by Image_PreviewEvent.
        /// </summary>
        private void OnClickPreview(object sender, MouseButtonEventArgs e)
        {
            ImageViewer.IsOpen = false;
        }

        #region 下载图片线程
        /// <summary>
        /// FIFO queue of Images waiting for their files, locked on itself. It is null until
        /// StartImageQueue runs.
        /// </summary>
        private Queue<Image> Stacks;
        /// <summary>
        /// Auto-reset event that wakes the download thread. It starts set, so the thread's first
        /// wait passes at once.
        /// </summary>
        private AutoResetEvent autoEvent;
        private void StartImageQueue()
        {
            Stacks = new Queue<Image>();
            this.autoEvent = new AutoResetEvent(true);
            // A background thread, so it does not keep the process alive.
            new Thread(new ThreadStart(DownloadImage)) { Name = "下载图片", IsBackground = true }.Start();
        }

        /// <summary>
        /// Loop of the download thread: takes one Image, reads its URL on the UI thread, and for
        /// http or https URLs either loads the cached file or starts a download. When the queue is
        /// empty it blocks until ImageEnStack signals.
        /// </summary>
        private void DownloadImage()
        {
            while (true)
            {
                try
                {
                    Image img = null;
                    lock (Stacks)
                    {
                        if (Stacks.Count > 0)
                        {
                            img = Stacks.Dequeue();
                        }
                    }
                    if (img != null)
                    {
                        // DataContext belongs to the UI thread, so it is read through
                        // Dispatcher.Invoke.
                        string url = (string)this.Dispatcher.Invoke((Func<Image, string>)((i) => i.DataContext?.ToString()), img);
                        if (!string.IsNullOrWhiteSpace(url))
                        {
                            Uri uri = new Uri(url);
                            // Only schemes starting with "http" are handled. A scheme shorter than
                            // four letters makes Substring throw, and the outer catch logs it.
                            if ("http".Equals(uri.Scheme.Substring(0, 4), StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Example: an MD5 of 16 bytes gives a 32-character upper-case hex
                                // file name with no extension.
                                string cachedFile = Path.Combine(ImageCachePath, MD5Hex(url));
                                if (!Directory.Exists(ImageCachePath))
                                {
                                    Directory.CreateDirectory(ImageCachePath);
                                }
                                try
                                {
                                    if (!File.Exists(cachedFile))
                                    {
                                        // A missing cache file is downloaded on a separate task so
                                        // the queue loop keeps going. Once the file is there the
                                        // same image is queued again, and the next pass finds the
                                        // file on disk and goes to LoadLocalImage.
                                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                                        {
                                            HttpDownloadFile(url, cachedFile);
                                            if (File.Exists(cachedFile))
                                            {
                                                ImageEnStack(img);
                                            }
                                        });
                                    }
                                    else
                                    {
                                        LoadLocalImage(img, cachedFile);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logger.Error(ex);
                                    // After an exception the cached file is deleted, so the next
                                    // request for this URL downloads it again.
                                    File.Delete(cachedFile);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
                // Waits only when nothing is left; otherwise the loop takes the next Image at
                // once.
                if (Stacks.Count <= 0)
                {
                    autoEvent.WaitOne();
                }
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public string HttpDownloadFile(string url, string path)
        {
            // Written to a file of its own and moved to path once complete, so a broken or
            // concurrent download never leaves a partial file in the cache.
            string part = path + "." + Guid.NewGuid().ToString("N");
            try
            {
                // 设置参数
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Timeout = 50000;
                request.KeepAlive = false;
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        //创建本地文件写入流
                        using (FileStream fileStream = new FileStream(part, FileMode.OpenOrCreate, FileAccess.Write, System.IO.FileShare.ReadWrite))
                        {
                            byte[] bArr = new byte[1024];
                            int size = responseStream.Read(bArr, 0, bArr.Length);
                            while (size > 0)
                            {
                                fileStream.Write(bArr, 0, size);
                                size = responseStream.Read(bArr, 0, bArr.Length);
                            }
                        }
                        // The move comes after the FileStream is closed. File.Move throws
                        // IOException when path already exists, and the catch then removes the
                        // part file.
                        File.Move(part, path);
                    }
                }
            }
            catch (IOException)
            {
                // A broken read, or path already written by another download of the same URL.
                File.Delete(part);
            }
            return path;
        }

        /// <summary>
        /// Drops Images still waiting in the queue. One already taken, or a download already
        /// running, still finishes and can queue its Image again.
        /// </summary>
        private void ClearStack()
        {
            lock (Stacks)
            {
                Stacks.Clear();
            }
        }
        /// <summary>
        /// Adds an Image and wakes the download thread, both under the lock. Called from the UI
        /// thread and from download tasks.
        /// </summary>
        private void ImageEnStack(Image img)
        {
            lock (Stacks)
            {
                Stacks.Enqueue(img);
                autoEvent.Set();
            }
        }
        #endregion

        /// <summary>
        /// Shows a cached file in img on its own dispatcher, started from a new thread. The picture
        /// is decoded at 75 pixels wide. Images tagged "x" shrink one side to keep the aspect ratio
        /// and get a margin that centres them in their cell. A parent Grid loses its gray
        /// background and its WaitingProgress placeholder.
        /// </summary>
        private void LoadLocalImage(Image img, string FileName)
        {
            // Images with no parent are skipped and stay as they are. This runs on the download
            // thread, so Parent is read on the image's own thread.
            if (img == null || img.Dispatcher.Invoke(() => img.Parent) == null)
            {
                return;
            }
            new Thread(new ThreadStart(() =>
            {
                img.Dispatcher.BeginInvoke(new Action<Image, string>((i, fileName) =>
                {
                    try
                    {
                        BitmapImage bitImg = new BitmapImage();
                        bitImg.BeginInit();
                        bitImg.UriSource = new Uri(fileName);
                        bitImg.DecodePixelWidth = 75;
                        bitImg.EndInit();
                        i.Source = bitImg;
                        if (i.Tag?.ToString() == "x")
                        {
                            // Example: a 300x600 file decoded at width 75 is 75x150 pixels, so
                            // Width becomes 75 * 75 / 150 = 37.5 and the left margin (75 - 37.5) /
                            // 2 = 18.75.
                            if (bitImg.PixelHeight > bitImg.PixelWidth)
                            {
                                double iWidth = i.Width;
                                i.Width = i.Height * bitImg.PixelWidth / bitImg.PixelHeight;
                                i.Margin = new Thickness((iWidth - i.Width) / 2.0, i.Margin.Top, i.Margin.Right, i.Margin.Bottom);
                            }
                            else
                            {
                                double iHeight = i.Height;
                                i.Height = i.Width * bitImg.PixelHeight / bitImg.PixelWidth;
                                i.Margin = new Thickness(i.Margin.Left, i.Margin.Top, i.Margin.Right, (iHeight - i.Height) / 2.0);
                            }
                        }
                        if (i.Parent != null && i.Parent is Grid)
                        {
                            Grid grid = i.Parent as Grid;
                            grid.Background = new SolidColorBrush(Colors.Transparent);
                            foreach (var child in grid.Children)
                            {
                                if (child is WaitingProgress)
                                {
                                    (child as WaitingProgress).Stop();
                                    grid.Children.Remove(child as WaitingProgress);
                                    // The loop stops right after the removal, so the collection
                                    // being enumerated is not used again.
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }), img, FileName);
            })).Start();
        }

        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes of content as upper-case hex, two characters per
        /// byte, used as the cache file name.
        /// </summary>
        private string MD5Hex(string content)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] b = md5.ComputeHash(Encoding.UTF8.GetBytes(content));
            StringBuilder sb = new StringBuilder();
            foreach (byte item in b)
            {
                sb.AppendFormat("{0:X2}", item);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Signature of OnReportEvent: question id, reply id and report type.
        /// </summary>
        public delegate void OnReportEventHandler(string questionId, string replyId, string reportType);
        /// <summary>
        /// Logger shared by all instances; every caught exception in this control is logged through
        /// it.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetLogger("CalroVel.Controls.PersonalCenter.MyCollection");
        #endregion
    }
}
