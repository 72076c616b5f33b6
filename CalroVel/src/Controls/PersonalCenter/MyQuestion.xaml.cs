/*
 * Shows the signed-in user's questions in a list, with the selected question's detail and its
 * replies below, loaded a page at a time. From here the user can answer with up to nine pictures,
 * reply to a reply, upvote, collect and report. When the control becomes visible, the list is
 * loaded and one question is selected, then its detail is fetched and the first page of replies is
 * built as nested panels in code. Avatars and pictures are not loaded inline: each Image carries
 * its URL in DataContext and is put on the Stacks queue, which one background thread drains into a
 * file cache named by the URL's MD5 hex before decoding from disk. selQuestion, selQuestionInfo
 * and replyPage hold the current selection and paging state, which the loaders and the click
 * handlers share. REST calls return their response directly and are made from UI-thread handlers,
 * so each one holds the UI until it returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using CalroVel.Entity;
using CalroVel.Models.MyQuestionAndReply.AddRestReply;
using CalroVel.Models.MyQuestionAndReply.GetMyReplyList;
using CalroVel.Models.MyQuestionAndReply.GetQuestionDetail;
using CalroVel.Models.MyQuestionAndReply.List;
using CalroVel.PEP.Utils;
using CalroVel.Utils;
using CalroVel.Utils.FormDataReq;
using NLog;
using CalroVel.Models.MyQuestionAndReply.UpsVote;
using CalroVel.Models.MyCollection.AddCollection;
using CalroVel.Models.MyCollection.GetCollectionList;

namespace CalroVel.Controls.PersonalCenter
{
    /// <summary>
    /// MyQuestion.xaml 的交互逻辑
    /// </summary>
    public partial class MyQuestion : UserControl
    {
        static Logger logger = LogManager.GetLogger("CalroVel.Controls.PersonalCenter.MyQuestion");
        /// <summary>
        /// Page size for every reply-list request. It also sets how many rows are skipped when a
        /// page is fetched again, and which page a rendered row came from (row index / 10).
        /// </summary>
        static readonly int replyPageSize = 10;

        /// <summary>
        /// Full paths of the pictures attached to the answer being written, in the order added. At
        /// most nine, and kept in step with the thumbnails inserted before addBtn in pic_list.
        /// </summary>
        private List<string> PicList;

        /// <summary>
        /// Pack-relative avatar shown at once on every avatar Image, until the download thread
        /// replaces it or when the server gives no portrait.
        /// </summary>
        private readonly string DEFAULT_USER_HEADPORTRAIT = "/Resources/img_head_s1.png";
        private string ImageCachePath;

        /// <summary>
        /// Uuid of the selected question. The answer, reply-to-reply, collect, question-upvote and
        /// report requests all send it, and LoadReplyList falls back to it when no id is passed.
        /// </summary>
        private string selQuestion;
        /// <summary>
        /// The list entry of the selected question. LoadQuestionInfo falls back to it, and
        /// QuestionUpvote reads and updates its Ups count.
        /// </summary>
        Models.MyQuestionAndReply.List.Response.Content selQuestionInfo = null;

        /// <summary>
        /// Zero-based index of the next reply page to request. LoadReplyList advances it only when
        /// a full page of replyPageSize comes back; every fresh load sets it to 0 first.
        /// </summary>
        private int replyPage = 0;
        /// <summary>
        /// Question ids the user has collected. It stays null until IsCollectioned fetches the
        /// server list or a collect succeeds, and afterwards it only grows locally.
        /// </summary>
        List<string> CollectList;

        public MyQuestion()
        {
            InitializeComponent();
            PicList = new List<string>();
            // The cache lives under GlobalData.DefaultCachePath\CalroVel\cache\image. The folder
            // itself is only created on the first download.
            ImageCachePath = System.IO.Path.Combine(GlobalData.DefaultCachePath, "CalroVel", "cache", "image");
        }
        /// <summary>
        /// Attaches the chosen files as 36x36 thumbnails. Paths already attached are skipped, and
        /// nothing is added past nine; the path is kept in each thumbnail's DataContext so a click
        /// can remove it again.
        /// </summary>
        private void AddPic_btnClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Multiselect = true;
            fileDialog.Title = "请选择图片";
            fileDialog.Filter = "图像文件(*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.jpe;*.png|JPEG 文件交换格式(*.jpg;*.jpeg)|*.jpg;*.jpeg;*.jpe|可移植网络图形(*.png)|*.png";
            //显示文件选择对话框
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (fileDialog.FileNames != null)
                {
                    foreach (var f in fileDialog.FileNames)
                    {
                        // The cap is checked before each file, so extra choices are dropped
                        // silently: with 7 attached and 4 chosen, only the first two new ones are
                        // added.
                        if (PicList.Count >= 9)
                        {
                            break;
                        }
                        if (!PicList.Contains(f))
                        {
                            PicList.Add(f);
                            Image addImg = new Image();
                            addImg.Source = new BitmapImage(new Uri(f));
                            addImg.DataContext = f;
                            addImg.Width = 36;
                            addImg.Cursor = Cursors.Hand;
                            addImg.Height = 36;
                            addImg.Margin = new Thickness(13, 0, 0, 0);
                            addImg.Stretch = Stretch.Fill;
                            addImg.PreviewMouseLeftButtonUp += Image_PreviewMouseLeftButtonUp;
                            // Count - 1 is the index just past the existing thumbnails. The new
                            // one goes before addBtn, which ClearAnswer expects to stay the last
                            // child.
                            pic_list.Children.Insert(PicList.Count - 1, addImg);
                            if (PicList.Count >= 9)
                            {
                                addBtn.Visibility = Visibility.Collapsed;
                            }
                            // In this custom numeric format "/9" is literal text, so a count of 3
                            // prints as 3/9.
                            CountLabel.Text = PicList.Count.ToString("0/9");
                        }
                    }
                }
            }
            // Runs whether or not the dialog was confirmed. Once any picture is attached, the
            // picture button gives way to the thumbnail strip.
            if (PicList.Count > 0)
            {
                pic.Visibility = Visibility.Collapsed;
                Pic_View.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Clicking a thumbnail detaches it, removing both its path (stored in DataContext when
        /// added) and the Image. The add button comes back because the count is now below nine.
        /// </summary>
        private void Image_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Image img = sender as Image;
            lock (pic_list)
            {
                if (img != null)
                {
                    PicList.Remove(img.DataContext?.ToString());
                    pic_list.Children.Remove(img);
                    addBtn.Visibility = Visibility.Visible;
                    CountLabel.Text = PicList.Count.ToString("0/9");
                    // After the last thumbnail goes, the strip is swapped back for the picture
                    // button, mirroring AddPic_btnClick.
                    if (PicList.Count == 0)
                    {
                        Pic_View.Visibility = Visibility.Collapsed;
                        pic.Visibility = Visibility.Visible;
                    }
                }
            }
        }
        /// <summary>
        /// Shows or hides the thumbnail strip, and swaps the picture icon so it shows which state
        /// is current.
        /// </summary>
        private void Switch_PicBar(object sender, RoutedEventArgs e)
        {
            if (Pic_View.Visibility == Visibility.Visible)
            {
                Pic_View.Visibility = Visibility.Collapsed;
                pic.NormalImagePath = "/Resources/icon_pic_normal_s1.png";
            }
            else
            {
                Pic_View.Visibility = Visibility.Visible;
                pic.NormalImagePath = "/Resources/icon_pic_click_s1.png";
            }
        }

        /// <summary>
        /// Opens or closes the answer editor (questionFrame). The sender's icon switches between
        /// the normal and the active image to match.
        /// </summary>
        private void AskPanelSwitchClick(object sender, RoutedEventArgs e)
        {
            ImageTextButton imgbtn = sender as ImageTextButton;
            if (questionFrame.Visibility == Visibility.Visible)
            {
                questionFrame.Visibility = Visibility.Collapsed;
                imgbtn.NormalImagePath = "/CalroVel;component/Resources/center/icon_Answer_normal.png";
            }
            else
            {
                questionFrame.Visibility = Visibility.Visible;
                imgbtn.NormalImagePath = "/CalroVel;component/Resources/center/icon_Answer_upon.png";
            }
        }

        /// <summary>
        /// Resets the detail pane, the answer editor and the reply list to an empty state before
        /// another question is shown, and sets replyPage back to the first page.
        /// </summary>
        private void ClearData()
        {
            replyPage = 0;

            Asker_Image.Source = new BitmapImage(new Uri(DEFAULT_USER_HEADPORTRAIT, System.UriKind.Relative));
            Asker_Name.Content = "";
            Ask_Title.Content = "";
            Ask_Content.Text = "";
            QuestionImageView.Children.Clear();
            questionFrame.Visibility = Visibility.Collapsed;
            ClearAnswer();
            AnswerBtn.NormalImagePath= "/CalroVel;component/Resources/center/icon_Answer_normal.png";
            CollectionBtn.NormalImagePath = "/CalroVel;component/Resources/center/icon_xin_normal.png";
            Ask_Upvote.NormalImagePath = "/CalroVel;component/Resources/icon_zan_normal_s1.png";
            CollectionBtn.IsEnabled = true;
            CollectionBtn.Content = "收藏";
            Ask_Upvote.Content = "0";
            replyCountLabel.Content = "共0条回复";
            replay_list.Children.Clear();
            // Returns the reply view to the top so the new question's replies start from their
            // first row.
            replyScrollViewer.ScrollToVerticalOffset(0);
            // SelectionChanged fires only if the index actually changes. When it does,
            // SortChangeEvent reloads page 0 of replies for the current selQuestion.
            replySort.SelectedIndex = 0;
        }
        /// <summary>
        /// Empties the answer editor: the text, the attached paths, every thumbnail, and the
        /// counter reset to 0/9.
        /// </summary>
        private void ClearAnswer()
        {
            suggest_content.Text = "";
            pic.NormalImagePath = "/Resources/icon_pic_click_s1.png";
            Pic_View.Visibility = Visibility.Visible;
            // Removes all children but the last one, which is addBtn, so only the add button is
            // left in pic_list.
            pic_list.Children.RemoveRange(0, pic_list.Children.Count-1);
            addBtn.Visibility = Visibility.Visible;
            CountLabel.Text = "0/9";
            PicList.Clear();
            Pic_View.Visibility = Visibility.Collapsed;
            pic.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Rebuilds question_list from the server's list of the user's questions, requested with
        /// QuestionType "1". The current selection is kept while it is still listed; otherwise the
        /// first listed item is selected.
        /// </summary>
        private void LoadQuestionList()
        {
            question_list.Items.Clear();
            Models.MyQuestionAndReply.List.Request question_req = new Models.MyQuestionAndReply.List.Request()
            {
                QuestionType = "1",
                
            };
            var question_resp = RestManager.CallRest<Models.MyQuestionAndReply.List.Request, Models.MyQuestionAndReply.List.Response>(question_req, question_req.RespType);
            if (question_resp != null && question_resp.Code == 200 && question_resp.Body.Page?.Content?.Count > 0)
            {
                bool MarkLoad = false;
                foreach (var item in question_resp.Body.Page.Content)
                {
                    // Entries without BookQuestionImg are skipped entirely. They get no list item
                    // and cannot become the selection.
                    if (item.BookQuestionImg != null)
                    {
                        // With nothing selected yet, the first usable entry becomes the selection,
                        // and the check below then marks it.
                        if (selQuestion == null)
                        {
                            selQuestion = item.BookQuestionImg.Uuid;
                            selQuestionInfo = item;
                        }
                        QuestionListBoxItem listItem = new QuestionListBoxItem();
                        listItem.Tag = item.BookQuestionImg.Uuid;
                        listItem.DataContext = item;
                        listItem.PreviewMouseLeftButtonUp += SelectQuestion_MouseUp;
                        listItem.Title = item.BookQuestionImg.BookName + "  " + item.BookQuestionImg.ChapterName;
                        // The date column shows the first seven characters with dashes turned into
                        // dots, so text shaped like yyyy-MM-dd... becomes yyyy.MM. Shorter text is
                        // shown as it is.
                        if (item.BookQuestionImg.CreateTime.Length<7)
                        {
                            listItem.DateTime = item.BookQuestionImg.CreateTime;
                        }
                        else
                        {
                            listItem.DateTime = item.BookQuestionImg.CreateTime.Substring(0, 7).Replace('-', '.');
                        }
                        // The number is printed followed by the literal suffix text of the format.
                        listItem.ReplyCount = item.BookQuestionImg.ReplyOneNum.ToString("0条回复");
                        if (selQuestion == item.BookQuestionImg.Uuid)
                        {
                            listItem.IsSelected = true;
                            MarkLoad = true;
                        }
                        question_list.Items.Add(listItem);
                    }
                }
                // The earlier selection is gone from the new list, so the first listed item is
                // selected instead, or none when nothing is listed.
                if (!MarkLoad)
                {
                    var firstItem = question_list.Items.Count > 0 ? question_list.Items[0] as QuestionListBoxItem : null;
                    selQuestionInfo = firstItem?.DataContext as Models.MyQuestionAndReply.List.Response.Content;
                    selQuestion = selQuestionInfo?.BookQuestionImg.Uuid;
                    if(firstItem != null)
                    {
                        firstItem.IsSelected = true;
                    }
                }
                question_list.UpdateLayout();
            }
            else
            {
                // A failed or empty response clears only selQuestionInfo. selQuestion keeps its
                // last value, and question_list is already empty.
                selQuestionInfo = null;
            }
        }

        /// <summary>
        /// Fills the detail pane for info, or for selQuestionInfo when info is null, and returns
        /// with no change when both are null. The detail request is tried first. If it fails or has
        /// no content, the same fields come from the list entry instead.
        /// </summary>
        private void LoadQuestionInfo(Models.MyQuestionAndReply.List.Response.Content info=null)
        {
            if(info==null && selQuestionInfo == null)
            {
                return;
            }
            if(info == null)
            {
                info = selQuestionInfo;
            }
            try
            {
                var question_req = new Models.MyQuestionAndReply.GetQuestionDetail.Request()
                {
                    QuestionId = info.BookQuestionImg.Uuid,
                };
                var question_resp = RestManager.CallRest<Models.MyQuestionAndReply.GetQuestionDetail.Request, Models.MyQuestionAndReply.GetQuestionDetail.Response>(question_req, question_req.RespType);
                // Cleared before either branch, so the old question's pictures are gone even when
                // the fallback branch has none to add.
                QuestionImageView.Children.Clear();
                if (question_resp != null && question_resp.Code == 200 && question_resp.Body.Page.Content.Count > 0)
                {
                    var page = question_resp.Body.Page;
                    // The avatar shows the default at once. Its URL goes into DataContext and the
                    // Image is queued, so the download thread swaps in the real picture once it is
                    // cached.
                    if (page.HeadPortrait != null)
                    {
                        Asker_Image.DataContext = page.HeadPortrait;
                        Asker_Image.Dispatcher.Invoke(new Action<Image>((Image image) =>
                        {
                            image.Source = new BitmapImage(new Uri(DEFAULT_USER_HEADPORTRAIT, System.UriKind.Relative));
                        }), Asker_Image);
                        ImageEnStack(Asker_Image);
                    }
                    Ask_Title.Content = page.Content[0].BookName + "  " + page.Content[0].ChapterName;
                    Asker_Name.Content = page.TerminalUserRealName;
                    Ask_Content.Text = page.Content[0].QuestionContent;
                    // RecordNum is nullable; a missing value shows as 0.
                    Ask_Upvote.Content = page.RecordNum ?? 0;
                    replyCountLabel.Content = info.BookQuestionImg.ReplyOneNum.ToString("共0条回复");
                    Ask_TimeSpan.Text = MyMessage.GetTimeDuration(page.Content[0].QuestionCreateTime);
                    
                    // A collected question locks the button in its collected state. Nothing here
                    // can uncollect it, and ClearData re-enables it for the next question.
                    if (page.CheckCollection==true)
                    {
                        CollectionBtn.NormalImagePath = "/CalroVel;component/Resources/center/icon_xin_upon.png";
                        CollectionBtn.IsEnabled = false;
                        CollectionBtn.Content = "已收藏";
                    }
                    if (page.CheckUps == true)
                    {
                        Ask_Upvote.NormalImagePath = "/CalroVel;component/Resources/icon_zan_upon_s1.png";
                    }
                    // Each picture gets a 75x75 grey tile holding the Image and a spinner on top.
                    // Tag "x" tells LoadLocalImage to fit the image to its aspect ratio and then
                    // remove the spinner and the grey background.
                    if (page.ImgPath?.Count > 0)
                    {
                        foreach (var path in page.ImgPath)
                        {
                            QuestionImageView.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => {
		                        Grid imggrid = new Grid();
		                        imggrid.Background = new SolidColorBrush(Color.FromRgb(238, 238, 242));
		                        imggrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
		                        imggrid.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
		                        imggrid.Width = 75;
		                        imggrid.Height = 75;
		                        Image image = new Image();
		                        Panel.SetZIndex(image, 0);
		                        image.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
		                        image.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
		                        image.Stretch = Stretch.Fill;
		                        image.Tag = "x";
		                        image.Width = 75;
		                        image.Height = 75;
	                            image.PreviewMouseLeftButtonUp += Image_PreviewEvent;
		                        image.DataContext = path;
                                ImageEnStack(image);
		                        imggrid.Children.Add(image);
		                        WaitingProgress waitingProgress = new WaitingProgress();
		                        Panel.SetZIndex(waitingProgress, 1);
		                        waitingProgress.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
		                        waitingProgress.VerticalAlignment = System.Windows.VerticalAlignment.Center;
		                        waitingProgress.Background = new SolidColorBrush(Colors.Gray);
		                        waitingProgress.Width = 75;
		                        waitingProgress.Height = 75;
		                        imggrid.Children.Add(waitingProgress);
                                    
		                        QuestionImageView.Children.Add(imggrid);
                            }));
                        }
                    }
                    
                }
                else
                {
                    // Fallback from the list entry. Here the collected state comes from
                    // IsCollectioned, which may first fetch the whole collection list from the
                    // server.
                    if (info.BookQuestionImg.TerminalUser.HeadPortrait != null)
                    {
                        Asker_Image.DataContext = info.BookQuestionImg.TerminalUser.HeadPortrait;
                        Asker_Image.Dispatcher.BeginInvoke(new Action<Image>((Image image) =>
                        {
                            image.Source = new BitmapImage(new Uri(DEFAULT_USER_HEADPORTRAIT, System.UriKind.Relative));
                        }), Asker_Image);
                        ImageEnStack(Asker_Image);
                    }
                    Ask_Title.Content = info.BookQuestionImg.BookName + "  " + info.BookQuestionImg.ChapterName;
                    Asker_Name.Content = info.BookQuestionImg.TerminalUser.RealName;
                    Ask_Content.Text = info.BookQuestionImg.QuestionContent;
                    Ask_Upvote.Content = info.BookQuestionImg.Ups;
                    replyCountLabel.Content = info.BookQuestionImg.ReplyOneNum.ToString("共0条回复");
                    Ask_TimeSpan.Text = MyMessage.GetTimeDuration(info.BookQuestionImg.CreateTime);
                    if (IsCollectioned(info.BookQuestionImg.Uuid))
                    {
                        CollectionBtn.NormalImagePath = "/CalroVel;component/Resources/center/icon_xin_upon.png";
                        CollectionBtn.IsEnabled = false;
                        CollectionBtn.Content = "已收藏";
                    }
                }
                
            }
            catch (Exception e)
            {
                // Any exception, such as a missing nested field, is only logged, so the pane may
                // be left partly filled.
                logger.Error(e);
            }
        }

        /// <summary>
        /// Fetches page replyPage of replies for question_id (selQuestion when null) and appends
        /// one row per new reply to replay_list. It returns the server's total, 0 when there is no
        /// question, or the current row count when the request fails or has no list. IsReload
        /// clears the rows only when fetching page 0.
        /// </summary>
        private int LoadReplyList(string question_id =null, string sortway=null, bool IsReload=true)
        {
            if (question_id == null && selQuestion == null)
            {
                return 0;
            }
            if(question_id == null)
            {
                question_id = selQuestion;
            }
            var question_req = new Models.MyQuestionAndReply.GetMyReplyList.Request()
            {
                Uuid = question_id,
                Page = replyPage,
                Size = replyPageSize,
            };
            // Flag is sent only for sort "1", the value carried in the sort box item's Tag. That
            // page is then also sorted locally by Ups, highest first.
            if(sortway=="1")
            {
                question_req.Flag = "1";
            }
            var question_resp = RestManager.CallRest<Models.MyQuestionAndReply.GetMyReplyList.Request, Models.MyQuestionAndReply.GetMyReplyList.Response>(question_req, question_req.RespType);
            if (question_resp != null && question_resp.Code == 200)
            {
                if (question_resp.Body.ReplyList?.Content != null)
                {
                    if (replyPage == 0&& IsReload)
                    {
                        replay_list.Children.Clear();
                    }
                    // Reached with rows still shown only when IsReload is false. If page 0 returns
                    // exactly as many replies as are shown, nothing is rebuilt: 3 rows shown and 3
                    // returned stops here with the total.
                    if (replay_list.Children.Count>0&&replyPage == 0 && replay_list.Children.Count== question_resp.Body.ReplyList.Content.Count)
                    {
                        return question_resp.Body.ReplyList.TotalElements;
                    }
                    if (sortway!="1") {
                        // Newest first. A missing or unparsable time counts as the oldest, so the
                        // order stays consistent.
                        question_resp.Body.ReplyList.Content.Sort((a, b) => {
                            DateTime dt1, dt2;
                            DateTime.TryParse(a.BookQuestionImg.CreateTime, out dt1);
                            DateTime.TryParse(b.BookQuestionImg.CreateTime, out dt2);
                            return dt2.CompareTo(dt1);
                        });
                    }
                    else
                    {
                        question_resp.Body.ReplyList.Content.Sort((a, b) => {
                            // Entries with missing data compare as equal, so they keep no
                            // particular place in the order.
                            if (a == null || b == null || a.BookQuestionImg == null || b.BookQuestionImg == null)
                            {
                                return 0;
                            }
                            return b.BookQuestionImg.Ups.CompareTo(a.BookQuestionImg.Ups);
                        });
                    }
                    if (question_resp.Body.ReplyList.Content.Count>0)
                    {
                        // The counter advances only on a full page. A short last page is requested
                        // again on the next downward scroll, and the skip below appends only the
                        // replies that are new since then.
                        if (question_resp.Body.ReplyList.Content.Count >= replyPageSize)
                        {
                            replyPage++;
                        }
                        // i skips the rows of this page that are already shown. Example: page 0
                        // gave 10 rows, so replyPage is now 1; page 1 then returns 4, i = 10 - 10
                        // = 0, and four rows are added. A later fetch of page 1 that returns 5
                        // gives i = 14 - 10 = 4, so only the fifth is added.
                        int i = replay_list.Children.Count - replyPageSize * replyPage;
                        if (i < 0)
                        {
                            i = 0;
                        }
                        for (; i < question_resp.Body.ReplyList.Content.Count; i++)
                        {
                            // Each reply becomes a vertical row. A header grid holds avatar, name,
                            // answer badge and relative time on the right. An indented content
                            // panel holds the text, pictures, nested replies box, footer buttons
                            // and a hidden reply editor, and a divider line ends the row.
                            var replyContent = question_resp.Body.ReplyList.Content[i];
                            //问题和解答
                            StackPanel replyBodyPanel = new StackPanel();
                            replyBodyPanel.Orientation = Orientation.Vertical;
                            Grid headNameGrid = new Grid();
                            replyBodyPanel.Children.Add(headNameGrid);
                            StackPanel headNamePanel = new StackPanel();
                            headNamePanel.Orientation = Orientation.Horizontal;
                            headNamePanel.HorizontalAlignment = HorizontalAlignment.Left;
                            headNameGrid.Children.Add(headNamePanel);
                            Image headImg = new Image();
                            headImg.Stretch = Stretch.Uniform;
                            headImg.Width = 36;
                            headImg.Height = 36;
                            // Clips the avatar with a geometry resource looked up from ReplayBody.
                            headImg.Clip = ReplayBody.FindResource("clipGeometry") as GeometryGroup;
                            // No portrait means the default avatar is set directly and nothing is
                            // queued. Otherwise the default shows until the download thread
                            // replaces it.
                            if (replyContent.BookQuestionImg.TerminalUser.HeadPortrait == null)
                            {
                                headImg.Source = new BitmapImage(new Uri(DEFAULT_USER_HEADPORTRAIT, System.UriKind.Relative));
                            }
                            else
                            {
                                headImg.DataContext = replyContent.BookQuestionImg.TerminalUser.HeadPortrait;
                                headImg.Dispatcher.BeginInvoke(new Action<Image>((Image image) =>
                                {
                                    image.Source = new BitmapImage(new Uri(DEFAULT_USER_HEADPORTRAIT, System.UriKind.Relative));
                                }), headImg);
                                ImageEnStack(headImg);
                            }
                            headNamePanel.Children.Add(headImg);
                            Label replyTitle = new Label();
                            replyTitle.VerticalContentAlignment = VerticalAlignment.Center;
                            replyTitle.Padding = new Thickness(0);
                            replyTitle.Foreground = new SolidColorBrush(Color.FromRgb(88, 87, 88));
                            replyTitle.Margin = new Thickness(8, 0, 7, 0);
                            replyTitle.FontSize = 14.5;
                            replyTitle.Content = replyContent.BookQuestionImg.TerminalUser.RealName;
                            headNamePanel.Children.Add(replyTitle);
                            Image answerImg = new Image();
                            answerImg.Stretch = Stretch.Fill;
                            answerImg.Width = 20;
                            answerImg.Height = 20;
                            answerImg.Clip = ReplayBody.FindResource("clipGeometry2") as GeometryGroup;
                            answerImg.Margin = new Thickness(0, 6, 0, 0);
                            answerImg.Source = new BitmapImage(new Uri("/Resources/center/img_da.png", System.UriKind.Relative));
                            headNamePanel.Children.Add(answerImg);
                            TextBlock replyTimeText = new TextBlock();
                            replyTimeText.HorizontalAlignment = HorizontalAlignment.Right;
                            replyTimeText.VerticalAlignment = VerticalAlignment.Center;
                            replyTimeText.Foreground = new SolidColorBrush(Color.FromRgb(205, 205, 205));
                            replyTimeText.FontSize = 13;
                            replyTimeText.Text = MyMessage.GetTimeDuration(replyContent.BookQuestionImg.CreateTime);
                            headNameGrid.Children.Add(replyTimeText);

                            // Rows are added in reply order as they are built. ReplyUpvote works
                            // out a row's page from its index in replay_list, and the skip above
                            // counts these rows.
                            replay_list.Children.Add(replyBodyPanel);
                            StackPanel replyContentPanel = new StackPanel();
                            replyContentPanel.Margin = new Thickness(44, 0, 0, 0);
                            replyContentPanel.Orientation = Orientation.Vertical;
                            replyBodyPanel.Children.Add(replyContentPanel);
                            if (replyContent.BookQuestionImg.ReplyContent != null)
                            {
                                TextBlock replyTextContent = new TextBlock();
                                replyTextContent.Margin = new Thickness(0, 10, 0, 0);
                                replyTextContent.Foreground = new SolidColorBrush(Color.FromRgb(88, 87, 88));
                                replyTextContent.TextWrapping = TextWrapping.Wrap;
                                replyTextContent.FontSize = 12.5;
                                replyTextContent.LineHeight = 23;
                                replyTextContent.Text = replyContent.BookQuestionImg.ReplyContent;
                                replyContentPanel.Children.Add(replyTextContent);
                            }
                            // Picture tiles are posted at Background priority, so they join the
                            // WrapPanel after the row has been built. Each tile's Image is queued
                            // for download only when its posted action runs.
                            if (replyContent.ImgPath != null && replyContent.ImgPath.Count > 0)
                            {
                                WrapPanel replyImgListView = new WrapPanel();
                                replyImgListView.ItemWidth = 90;
                                replyImgListView.Width = 270;
                                replyImgListView.ItemHeight = 90;
                                replyImgListView.HorizontalAlignment = HorizontalAlignment.Left;
                                replyContentPanel.Children.Add(replyImgListView);
                                foreach (var path in replyContent.ImgPath)
                                {
                                    replyImgListView.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action<WrapPanel>((WrapPanel panel) =>
                                    {
                                        Grid imggrid = new Grid();
                                        imggrid.Background = new SolidColorBrush(Color.FromRgb(238, 238, 242));
                                        imggrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                        imggrid.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                                        imggrid.Width = 75;
                                        imggrid.Height = 75;
                                        Image image = new Image();
                                        Panel.SetZIndex(image, 0);
                                        image.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                        image.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                                        image.Stretch = Stretch.Fill;
                                        image.Tag = "x";
                                        image.Width = 75;
                                        image.Height = 75;
                                        image.PreviewMouseLeftButtonUp += Image_PreviewEvent;
                                        image.DataContext = path;
                                        ImageEnStack(image);
                                        imggrid.Children.Add(image);
                                        WaitingProgress waitingProgress = new WaitingProgress();
                                        Panel.SetZIndex(waitingProgress, 1);
                                        waitingProgress.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                        waitingProgress.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                        waitingProgress.Background = new SolidColorBrush(Colors.Gray);
                                        waitingProgress.Width = 75;
                                        waitingProgress.Height = 75;
                                        imggrid.Children.Add(waitingProgress);


                                        panel.Children.Add(imggrid);
                                    }), replyImgListView);
                                    
                                }
                            }
                            //回复部分
                            Border secondReplyContentBorder = new Border();
                            // Grey box holding replies to this reply. It is collapsed when there
                            // are none, and SecondReplyBtn_Click makes it visible again when the
                            // user adds one.
                            secondReplyContentBorder.Background = new SolidColorBrush(Color.FromRgb(243, 243, 244));
                            secondReplyContentBorder.Padding = new Thickness(14);
                            secondReplyContentBorder.Margin = new Thickness(0, 13, 0, 0);
                            replyContentPanel.Children.Add(secondReplyContentBorder);
                            StackPanel secondReplyPanel = new StackPanel();
                            secondReplyPanel.Orientation = Orientation.Vertical;
                            secondReplyContentBorder.Child = secondReplyPanel;
                            
                            if (replyContent.RestReply != null && replyContent.RestReply.Count>0)
                            {
                                foreach (var rest_item in replyContent.RestReply)
                                {
                                    Grid nameReplyContentGrid = new Grid();
                                    nameReplyContentGrid.HorizontalAlignment = HorizontalAlignment.Left;
                                    nameReplyContentGrid.ColumnDefinitions.Add(new ColumnDefinition()
                                    {
                                        Width = new GridLength(1,GridUnitType.Auto)
                                    });
                                    nameReplyContentGrid.ColumnDefinitions.Add(new ColumnDefinition()
                                    {
                                        Width = new GridLength(1, GridUnitType.Star)
                                    });
                                    secondReplyPanel.Children.Add(nameReplyContentGrid);
                                    TextBlock secondReplyName = new TextBlock();
                                    secondReplyName.SetValue(Grid.ColumnProperty, 0);
                                    secondReplyName.Foreground = new SolidColorBrush(Color.FromRgb(88, 87, 88));
                                    secondReplyName.FontSize = 14;
                                    // The name is followed by a full-width colon. A missing
                                    // TerminalUser leaves just the colon.
                                    secondReplyName.Text = (rest_item.TerminalUser?.RealName + "：");
                                    nameReplyContentGrid.Children.Add(secondReplyName);

                                    StackPanel secondReplyContentPanel = new StackPanel();
                                    secondReplyContentPanel.Orientation = Orientation.Vertical;
                                    secondReplyContentPanel.SetValue(Grid.ColumnProperty, 1);
                                    nameReplyContentGrid.Children.Add(secondReplyContentPanel);
                                    TextBlock secondReplyContentText = new TextBlock();
                                    secondReplyContentText.Foreground = new SolidColorBrush(Color.FromRgb(157, 157, 158));
                                    secondReplyContentText.TextWrapping = TextWrapping.Wrap;
                                    secondReplyContentText.FontSize = 14;
                                    secondReplyContentText.Text = rest_item.ReplyContent;
                                    secondReplyContentPanel.Children.Add(secondReplyContentText);
                                }
                            }
                            else
                            {
                                secondReplyContentBorder.Visibility = Visibility.Collapsed;
                            }
                            Grid fooderGrid = new Grid();
                            fooderGrid.Margin = new Thickness(0, 13, 0, 0);
                            replyContentPanel.Children.Add(fooderGrid);
                            StackPanel footerPanel = new StackPanel();
                            footerPanel.HorizontalAlignment = HorizontalAlignment.Right;
                            footerPanel.Orientation = Orientation.Horizontal;
                            fooderGrid.Children.Add(footerPanel);
                            // The teacher label is the first child of footerPanel when present.
                            // ReplyUpvote relies on that position and on the child count (3 without
                            // the label, 4 with it).
                            if (replyContent.BookQuestionImg.IsTeacherUp == true && replyContent.BookQuestionImg.Ups > 0)
                            {
                                var sp = new TextBlock()
                                {
                                    Text = "老师点赞",
                                    Margin = new Thickness(0, 3, 10, 0),
		                            FontSize = 12,
		                            Foreground = new SolidColorBrush(Color.FromRgb(48, 152, 63)),
                                };
                                footerPanel.Children.Add(sp);
                            }
                            // The reply id ties this row's controls to the server: it is the
                            // report button's Tag, the combo box's and the editor's DataContext,
                            // and the upvote button's DataContext.
                            var reply_id = replyContent.UserCheck.ReplyId;
                            ImageTextButton doReport = new ImageTextButton();
                            doReport.Margin = new Thickness(0, 0, 20, 0);
                            doReport.Style = FindResource("ImageTextButton") as Style;
                            doReport.Foreground = new SolidColorBrush(Color.FromRgb(205, 205, 205));
                            doReport.FontSize = 12;
                            doReport.ImageSize = 0;
                            doReport.Tag = reply_id;
                            doReport.Content = "举报";
                            doReport.Click += Report_Click;
                            // The report combo box has zero width inside a zero-width grid, so
                            // only its drop-down ever appears, opened by Report_Click. Its first
                            // item is a hidden placeholder that stays selected, so any real choice
                            // raises SelectionChanged.
                            Grid reportOptionGrid = new Grid();
                            reportOptionGrid.Width= 0;
                            reportOptionGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                            ComboBox options = new ComboBox();
                            options.SelectionChanged += Report_SelectionChanged;
                            options.Width = 0;
                            options.DataContext = reply_id;
                            reportOptionGrid.Margin = new Thickness(0, 0, 180, 0);
                            options.Style = FindResource("SelectStyle") as Style;
                            options.Items.Add(new ComboBoxItem()
                            {
                                Content = "举报",
                                Visibility=Visibility.Collapsed
                            });
                            options.Items.Add(new ComboBoxItem()
                            {
                                Content = "恶意人身攻击"
                            });
                            options.Items.Add(new ComboBoxItem()
                            {
                                Content = "色情、低俗或有害内容"
                            });
                            options.Items.Add(new ComboBoxItem()
                            {
                                Content = "反动言论"
                            });
                            options.Items.Add(new ComboBoxItem()
                            {
                                Content = "其它原因"
                            });
                            // Links the report button to its combo box, which Report_Click reads
                            // back from DataContext.
                            doReport.DataContext = options;
                            footerPanel.Children.Add(doReport);
                            fooderGrid.Children.Add(reportOptionGrid);
                            reportOptionGrid.Children.Add(options);

                            ImageTextButton doReply = new ImageTextButton();
                            doReply.Margin = new Thickness(0, 0, 10, 0);
                            doReply.Style = FindResource("ImageTextButton") as Style;
                            doReply.Foreground = new SolidColorBrush(Color.FromRgb(205, 205, 205));
                            doReply.FontSize = 12;
                            doReply.NormalImagePath = "/CalroVel;component/Resources/icon_huifu_normal_s1.png";
                            doReply.HoverImagePath = "/CalroVel;component/Resources/icon_huifu_over_s1.png";
                            doReply.PressImagePath = "/CalroVel;component/Resources/icon_huifu_upon_s1.png";
                            doReply.Click += Reply_Click;
                            doReply.ImageSize = 20;
                            doReply.Content = "";
                            footerPanel.Children.Add(doReply);

                            ImageTextButton doUpvote = new ImageTextButton();
                            doUpvote.Style = FindResource("ImageTextButton") as Style;
                            doUpvote.Foreground = new SolidColorBrush(Color.FromRgb(205, 205, 205));
                            doUpvote.FontSize = 12;
                            // The icon starts as upvoted when the server says this user has
                            // already upvoted the reply.
                            if (replyContent.UserCheck.CheckUps == true)
                            {
                                doUpvote.NormalImagePath = "/CalroVel;component/Resources/center/icon_zan_upon.png";
                            }
                            else
                            {
                                doUpvote.NormalImagePath = "/CalroVel;component/Resources/icon_zan_normal_s1.png";
                            }
                            doUpvote.HoverImagePath = "/CalroVel;component/Resources/icon_zan_over_s1.png";
                            doUpvote.PressImagePath = "/CalroVel;component/Resources/icon_zan_upon_s1.png";
                            doUpvote.ImageSize = 20;
                            // The question id in Tag lets ReplyUpvote fetch the reply again and
                            // update the teacher label.
                            doUpvote.Tag = question_id;
                            doUpvote.DataContext = reply_id;
                            doUpvote.Click += ReplyUpvote;
                            doUpvote.Content = replyContent.BookQuestionImg.Ups;
                            footerPanel.Children.Add(doUpvote);

                            // Hidden reply editor for this reply. Its DataContext is the nested
                            // replies box, so SecondReplyBtn_Click can append the new reply there
                            // without a name lookup.
                            StackPanel secondReplyEdit = new StackPanel();
                            secondReplyEdit.Margin = new Thickness(0, 8, 0, 0);
                            secondReplyEdit.Visibility = Visibility.Collapsed;
                            secondReplyEdit.Orientation = Orientation.Vertical;
                            secondReplyEdit.DataContext = secondReplyContentBorder;
                            replyContentPanel.Children.Add(secondReplyEdit);
                            Border editTextBorder = new Border();
                            editTextBorder.Padding = new Thickness(8, 10, 8, 10);
                            editTextBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(196, 196, 196));
                            editTextBorder.BorderThickness = new Thickness(1);
                            editTextBorder.CornerRadius = new CornerRadius(1);
                            secondReplyEdit.Children.Add(editTextBorder);
                            TipTextBox editText = new TipTextBox();
                            editText.Foreground = new SolidColorBrush(Color.FromRgb(88, 87, 88));
                            editText.TipColor = "#C4C4C4";
                            editText.MaxLength = 10000;
                            editText.AcceptsReturn = true;
                            editText.TextWrapping = TextWrapping.Wrap;
                            editText.MinHeight = 60;
                            editText.TipText = "请输入你的回复";
                            editText.DataContext = reply_id;
                            editTextBorder.Child = editText;

                            Grid editToobarGrid = new Grid();
                            secondReplyEdit.Children.Add(editToobarGrid);
                            Button editSubmit = new Button();
                            editSubmit.Cursor = Cursors.Hand;
                            editSubmit.BorderBrush = new SolidColorBrush(Color.FromRgb(216, 216, 216));
                            editSubmit.Margin = new Thickness(0, 8, 0, 0);
                            editSubmit.HorizontalAlignment = HorizontalAlignment.Right;
                            editSubmit.FocusVisualStyle = null;
                            editSubmit.Content = "回复";
                            editSubmit.Style = FindResource("GrayButton") as Style;
                            editSubmit.BorderThickness = new Thickness(1);
                            editSubmit.FontSize = 14;
                            editSubmit.Width = 88;
                            editSubmit.Height = 30;
                            editSubmit.Click += SecondReplyBtn_Click;
                            // The submit button finds its text box through DataContext, and the
                            // reply button finds this editor the same way. These links are the
                            // only path the handlers have to the right row's controls.
                            editSubmit.DataContext = editText;
                            editToobarGrid.Children.Add(editSubmit);
                            doReply.DataContext = secondReplyEdit;

                            //分割线
                            Line replyContentSplit = new Line();
                            replyContentSplit.Fill = new SolidColorBrush(Color.FromRgb(216, 216, 216));
                            replyContentSplit.Stroke = new SolidColorBrush(Color.FromRgb(216, 216, 216));
                            replyContentSplit.Margin = new Thickness(0, 16, 0, 10);
                            replyContentSplit.Height = 1;
                            replyContentSplit.X1 = 0;
                            replyContentSplit.Y1 = 0;
                            replyContentSplit.X2 = 670;
                            replyContentSplit.Y2 = 0;
                            replyBodyPanel.Children.Add(replyContentSplit);
                        }
                    }
                    else
                    {
                        // An empty first page shows a single placeholder text instead of rows. On
                        // later pages an empty response adds nothing.
                        if (replyPage == 0)
                        {
                            replay_list.Children.Clear();
                            replay_list.Children.Add(new TextBlock()
                            {
                                Text = "暂无回复"
                            });
                        }
                    }
                    return question_resp.Body.ReplyList.TotalElements;
                }
            }
            // Reached when the request failed or the response had no reply list. The rows already
            // shown are counted instead.
            return replay_list.Children.Count;
        }
        // 预览大图
        private void Image_PreviewEvent(object sender, MouseButtonEventArgs e)
        {
            // Opens the ImageViewer popup with a fresh BitmapImage from the same file, since the
            // tile's bitmap was decoded only 75 pixels wide. A tile with no BitmapImage yet,
            // because its download has not finished, does nothing.
            Image img = sender as Image;
            if (img == null)
            {
                return;
            }
            BitmapImage source = img.Source as BitmapImage;
            if (source == null)
            {
                return;
            }
            try
            {
                BitmapImage tmp = new BitmapImage();
                tmp.BeginInit();
                tmp.UriSource = new Uri(source.UriSource.AbsoluteUri);
                tmp.EndInit();
                ImageLook.Source = tmp;
                double fWidth;
                double fHeigth;
                // A picture larger than the control in either direction is scaled to fit while
                // keeping its ratio. With a control of 800x600, a 1000x2000 picture gets height
                // 600 and width 1000*600/2000 = 300; a 2000x1000 one gets width 800 and height
                // 1000*800/2000 = 400.
                if (tmp.PixelHeight > this.RenderSize.Height || tmp.PixelWidth > this.RenderSize.Width)
                {
                    if (tmp.PixelHeight > tmp.PixelWidth)
                    {
                        fHeigth = this.RenderSize.Height;
                        fWidth = tmp.PixelWidth * this.RenderSize.Height / tmp.PixelHeight;
                        // The first fit can still overflow the other side. With a control of
                        // 300x600 and a 1000x1200 picture, width becomes 500, so both sides are
                        // scaled by 300/500 to 300x360.
                        if (fWidth > this.RenderSize.Width)
                        {
                            fHeigth = fHeigth * this.RenderSize.Width / fWidth;
                            fWidth = this.RenderSize.Width;
                        }
                    }
                    else
                    {
                        fWidth = this.RenderSize.Width;
                        fHeigth = tmp.PixelHeight * this.RenderSize.Width / tmp.PixelWidth;
                        if (fHeigth > this.RenderSize.Height)
                        {
                            fWidth = fWidth * this.RenderSize.Height / fHeigth;
                            fHeigth = this.RenderSize.Height;
                        }
                    }

                }
                else
                {
                    fWidth = tmp.PixelWidth;
                    fHeigth = tmp.PixelHeight;
                }

                ImageLook.Width = fWidth;
                ImageLook.Height = fHeigth;
                // The grid behind the picture is sized to the whole control, so the popup covers
                // it; a click on it runs OnClickPreview and closes it.
                ImageGrid.Width = this.RenderSize.Width;
                ImageGrid.Height = this.RenderSize.Height;
                ImageViewer.IsOpen = true;
            }catch(Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// Raised for the last report reason, with question id, reply id and report type "2", so
        /// the host can handle that case itself. Every other reason is sent directly from
        /// Report_SelectionChanged.
        /// </summary>
        public delegate void OnReportEventHandler(string questionId, string replyId, string reportType);
        public event OnReportEventHandler OnReportEvent;

        private void Report_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox select = sender as ComboBox;
            if (select != null)
            {
                try
                {
                    // Index 0 is the hidden placeholder and is ignored. This also stops the
                    // handler acting again when it resets the box itself.
                    if (select.SelectedItem != null && select.SelectedIndex != 0)
                    {
                        string reply_id = select.DataContext?.ToString();
                        string report_content = (select.SelectedItem as ComboBoxItem).Content?.ToString()??"";
                        // The reset raises SelectionChanged again before the report is sent, and
                        // that nested call sees index 0 and does nothing. The box is ready for
                        // another report.
                        select.SelectedIndex = 0;
                        if (report_content == "其它原因")
                        {
                            OnReportEvent?.Invoke(selQuestion, reply_id, "2");
                        }
                        else
                        {
                            MainWindowNew.ReportRequest(selQuestion, reply_id, report_content, "2");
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
        /// Posts a reply to a reply. The text box comes from the button's DataContext and the reply
        /// id from the text box's DataContext. On success the text is cleared and a "name：text"
        /// line for the current user is appended locally to the nested box, without reloading.
        /// </summary>
        private void SecondReplyBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
            {
                return;
            }
            TipTextBox tip = btn.DataContext as TipTextBox;
            if (tip == null)
            {
                return;
            }
            string content = tip.Text;
            // Only an exactly empty string is refused. Text made only of spaces or newlines is
            // still sent.
            if (content == "")
            {
                MessageBox.Show("请输入你的回复");
                return;
            }
            try
            {
                var request = new Models.MyQuestionAndReply.AddRestReply.Request()
                {
                    QuestionId = selQuestion
                };
                request.ReplyId = tip.DataContext?.ToString();
                request.ReplyContent = content;
                var response = RestManager.CallRest<Models.MyQuestionAndReply.AddRestReply.Request, Models.MyQuestionAndReply.AddRestReply.Response>(request, request.RespType);
                if (response != null && response.Code == 200)
                {
                    tip.Text = "";
                    // Walks up from the text box to its border and then to the editor panel, whose
                    // DataContext is the nested replies box set in LoadReplyList. This relies on
                    // that exact nesting.
                    var editPanel = (tip.Parent as Border).Parent as StackPanel;
                    var replyListBorder = editPanel.DataContext as Border;
                    if (replyListBorder.Visibility != Visibility.Visible)
                    {
                        replyListBorder.Visibility = Visibility.Visible;
                    }
                    var replyList = replyListBorder.Child as StackPanel;
                    //名称框
                    Grid nameReplyContentGrid = new Grid();
                    nameReplyContentGrid.HorizontalAlignment = HorizontalAlignment.Left;
                    nameReplyContentGrid.ColumnDefinitions.Add(new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Auto)
                    });
                    nameReplyContentGrid.ColumnDefinitions.Add(new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    });
                    replyList.Children.Add(nameReplyContentGrid);
                    TextBlock secondReplyName = new TextBlock();
                    secondReplyName.SetValue(Grid.ColumnProperty, 0);
                    secondReplyName.Foreground = new SolidColorBrush(Color.FromRgb(88, 87, 88));
                    secondReplyName.FontSize = 14;
                    secondReplyName.Text = GlobalData.UserInfo?.Name + "：";
                    nameReplyContentGrid.Children.Add(secondReplyName);

                    StackPanel secondReplyContentPanel = new StackPanel();
                    secondReplyContentPanel.Orientation = Orientation.Vertical;
                    secondReplyContentPanel.SetValue(Grid.ColumnProperty, 1);
                    nameReplyContentGrid.Children.Add(secondReplyContentPanel);
                    TextBlock secondReplyContentText = new TextBlock();
                    secondReplyContentText.Foreground = new SolidColorBrush(Color.FromRgb(157, 157, 158));
                    secondReplyContentText.TextWrapping = TextWrapping.Wrap;
                    secondReplyContentText.FontSize = 14;
                    secondReplyContentText.Text = content;
                    secondReplyContentPanel.Children.Add(secondReplyContentText);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// Shows or hides the reply editor linked through DataContext, and swaps the reply icon so
        /// it shows whether the editor is open.
        /// </summary>
        private void Reply_Click(object sender, RoutedEventArgs e)
        {
            ImageTextButton btn = sender as ImageTextButton;
            if (btn == null)
            {
                return;
            }
            StackPanel panel = btn.DataContext as StackPanel;
            if (panel == null)
            {
                return;
            }

            if (panel.Visibility == Visibility.Collapsed)
            {
                panel.Visibility = Visibility.Visible;
                btn.NormalImagePath = "/CalroVel;component/Resources/icon_huifu_upon_s1.png";
            }
            else
            {
                panel.Visibility = Visibility.Collapsed;
                btn.NormalImagePath = "/CalroVel;component/Resources/icon_huifu_normal_s1.png";
            }
        }
        /// <summary>
        /// Opens the drop-down of the row's zero-width report combo box. The chosen reason is then
        /// handled by Report_SelectionChanged.
        /// </summary>
        private void Report_Click(object sender, RoutedEventArgs e)
        {
            ImageTextButton btn = sender as ImageTextButton;
            if (btn != null)
            {
                try
                {
                    var select = btn.DataContext as ComboBox;
                    select.IsDropDownOpen = true;
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Each time the control becomes visible, everything is reloaded: the question list, the
        /// empty-state or body views, the detail pane and the first reply page. The work is queued
        /// at Background priority, so it runs after the pending layout and input work. Becoming
        /// hidden does nothing.
        /// </summary>
        private void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(()=> {
                    LoadQuestionList();
                    if (question_list.Items?.Count > 0)
                    {
                        if (ReplayBody.Visibility != Visibility.Visible)
                        {
                            ReplayBody.Visibility = Visibility.Visible;
                        }
                        Body.Visibility = Visibility.Visible;
                        EmptyDataView.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        if (ReplayBody.Visibility != Visibility.Collapsed)
                        {
                            ReplayBody.Visibility = Visibility.Collapsed;
                        }
                        Body.Visibility = Visibility.Collapsed;
                        EmptyDataView.Visibility = Visibility.Visible;
                    }
                    LoadQuestionInfo();
                    // Restarts paging so the list is rebuilt from the first page for whichever
                    // question is now selected.
                    replyPage = 0;
                    LoadReplyList(null,null, true);
                }));
                
            }
        }
        private void SelectQuestion_MouseUp(object sender, RoutedEventArgs e)
        {
            // Switches the detail pane and the reply list to the clicked item's question. An item
            // whose DataContext is not a list entry is ignored.
            selQuestionInfo = (sender as QuestionListBoxItem).DataContext as Models.MyQuestionAndReply.List.Response.Content;
            if (selQuestionInfo != null)
            {
                // Set before ClearData, whose sort reset can load the selected question's replies.
                selQuestion = selQuestionInfo.BookQuestionImg.Uuid;
                ClearData();
                // Pending avatar and picture downloads for the old question are dropped, then the
                // new question and its reply rows queue their own.
                ClearStack();
                LoadQuestionInfo();
                // ClearData's sort reset may have paged the replies already.
                replyPage = 0;
                LoadReplyList(null, null, true);
                if (ReplayBody.Visibility != Visibility.Visible)
                {
                    ReplayBody.Visibility = Visibility.Visible;
                }
            }
        }
        private void AnswerBtnClick(object sender, RoutedEventArgs e)
        {
            // Posts the answer as a multipart form: questionId, replyContent and each attached
            // picture under the field name "files". An answer needs text or at least one picture.
            string content = suggest_content.Text;
            if(string.IsNullOrEmpty(content) && PicList.Count <=0)
            {
                MessageBox.Show("请输入你的回答");
                return;
            }
            try
            {
                string target = RestManager.ApplicationConfig.Host + "/api/v1/myQuestionAndReply/newAddQuestionReply";
                FormData formData = new FormData();
                formData.Add("questionId", selQuestion);
                formData.Add("replyContent", content);
                PicList.ForEach((string uri) =>
                {
                    formData.AddFile("files", uri);
                });
                var formResp = formData.PostForm(target, null, null, null, 20000);
                if (formResp != null && formResp.Code == 200)
                {
                    // On success the editor is closed and emptied and page 0 of replies is
                    // reloaded, so the new answer shows; the reply counts on the pane and in the
                    // list are then refreshed.
                    questionFrame.Visibility = Visibility.Collapsed;
                    AnswerBtn.NormalImagePath = "/CalroVel;component/Resources/center/icon_Answer_normal.png";
                    ClearAnswer();
                    replyPage = 0;
                    int replyPageCount = LoadReplyList(null, null, true);
                    // The larger of the returned count and the rows shown is used. A return of 0
                    // with 5 rows on screen shows 5.
                    if(replyPageCount<replay_list.Children.Count)
                    {
                        replyPageCount = replay_list.Children.Count;
                    }
                    replyCountLabel.Content = replyPageCount.ToString("共0条回复");
                    QuestionListBoxItem item = question_list.SelectedItem as QuestionListBoxItem;
                    if (item!=null)
                    {
                        // The list item is updated only while it still belongs to the question the
                        // answer was posted to.
                        if (item.Tag?.ToString() == selQuestion)
                        {
                            item.ReplyCount = replyPageCount.ToString("0条回复");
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
        /// The download thread starts here, on the first Loaded event only (Loaded comes again
        /// when the control is put back in the tree), and the sort box selects time order.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Stacks == null)
            {
                StartImageQueue();
            }
            replySort.SelectedIndex = 0;
        }

        private void CollectionQuestionITB(object sender, RoutedEventArgs e)
        {
            // Adds selQuestion to the user's collection. Any response code below 400 counts as
            // success. On failure the serialized response, or a note that it was null, is logged
            // and a message is shown.
            logger.Info("点击收藏-开始---QuestionId :"+selQuestion);
            try
            {
                var request = new Models.MyCollection.AddCollection.Request()
                {
                    QuestionId = selQuestion
                };
                var result = RestManager.CallRest<Models.MyCollection.AddCollection.Request, Models.MyCollection.AddCollection.Response>(request, request.RespType);
                if (result != null && result.Code < 400)
                {
                    if (CollectList == null)
                    {
                        CollectList = new List<string>();
                    }
                    // The id is recorded locally so IsCollectioned sees it. With the list now
                    // non-empty, IsCollectioned no longer fetches the server list.
                    CollectList.Add(selQuestion);
                    CollectionBtn.NormalImagePath = "/CalroVel;component/Resources/center/icon_xin_upon.png";
                    CollectionBtn.IsEnabled = false;
                    CollectionBtn.Content = "已收藏";
                    MainWindowNew.Instance?.ShowMessageModal("已收藏");
                }
                else
                {
                    if (result != null)
                    {
                        string json = JsonUtils.Serialize(result);
                        if (!string.IsNullOrEmpty(json))
                        {
                            logger.Error("收藏失败---result : " + json);
                        }
                    }
                    else
                    {
                        logger.Error("收藏失败------result : null");
                    }
                    MainWindowNew.Instance?.ShowMessageModal("收藏失败，请稍后再试");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                MainWindowNew.Instance?.ShowMessageModal("收藏失败，请稍后再试");
            }
            logger.Info("点击收藏-结束");
        }

        /// <summary>
        /// Looks up question_id in CollectList, fetching the server's collection list first when
        /// the cache is null or empty. An empty or failed fetch returns false and leaves the cache
        /// empty, so the next call fetches again. An exception is logged and also gives false.
        /// </summary>
        private bool IsCollectioned(string question_id)
        {
            try
            {
                if (CollectList == null || CollectList.Count <= 0)
                {
                    var request = new Models.MyCollection.GetCollectionList.Request();
                    var result = RestManager.CallRest<Models.MyCollection.GetCollectionList.Request, Models.MyCollection.GetCollectionList.Response>(request, request.RespType);
                    if (result != null && result.Code == 200)
                    {
                        if (result.Body.Map.Content?.Count > 0)
                        {
                            CollectList = new List<string>();
                            foreach (var item in result.Body.Map.Content)
                            {
                                CollectList.Add(item.QuestionId);
                            }
                        }
                        else
                        {
                            return false;
                        }

                    }
                    else
                    {
                        return false;
                    }
                }
                foreach (var item in CollectList)
                {
                    if (item == question_id)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            return false;
        }

        private void QuestionUpvote(object sender, RoutedEventArgs e)
        {
            try
            {
                // UpsType 1 votes on the question itself. The server answers with the new count,
                // which works as a toggle.
                var question_req = new Models.MyQuestionAndReply.UpsVote.Request()
                {
                    QuestionId = selQuestion,
                    UpsType = 1
                };
                var question_resp = RestManager.CallRest<Models.MyQuestionAndReply.UpsVote.Request, Models.MyQuestionAndReply.UpsVote.Response>(question_req, question_req.RespType);
                if (question_resp != null && question_resp.Code == 200)
                {
                    Ask_Upvote.Content = question_resp.Body.UpsNum;
                    // The icon follows the direction of change against the stored count. With an
                    // old count of 5, a new 6 shows the upvoted icon, a new 4 the normal one, and
                    // 5 leaves it as it is. The stored count is then updated for the next click.
                    int old_upvote = selQuestionInfo.BookQuestionImg.Ups;
                    selQuestionInfo.BookQuestionImg.Ups = question_resp.Body.UpsNum;
                    if(old_upvote>question_resp.Body.UpsNum)
                    {
                        Ask_Upvote.NormalImagePath = "/CalroVel;component/Resources/icon_zan_normal_s1.png";
                    }
                    else if(old_upvote <question_resp.Body.UpsNum)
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

        private void ReplyUpvote(object sender, RoutedEventArgs e)
        {
            try
            {
                // UpsType 2 votes on a reply. The button shows the server's new count, and the
                // icon follows the returned UpsFlag rather than the change in count.
                ImageTextButton imageButton = sender as ImageTextButton;
                string question_id = imageButton.Tag?.ToString();
                string reply_ID = imageButton.DataContext?.ToString();
                var question_req = new Models.MyQuestionAndReply.UpsVote.Request()
                {
                    ReplyId = reply_ID,
                    UpsType = 2
                };
                var question_resp = RestManager.CallRest<Models.MyQuestionAndReply.UpsVote.Request, Models.MyQuestionAndReply.UpsVote.Response>(question_req, question_req.RespType);
                if (question_resp != null && question_resp.Code == 200)
                {
                    imageButton.Content = question_resp.Body.UpsMap.UpsNum;
                    if (question_resp.Body.UpsMap.UpsFlag)
                    {
                        imageButton.NormalImagePath = "/CalroVel;component/Resources/icon_zan_upon_s1.png";
                    }
                    else
                    {
                        imageButton.NormalImagePath = "/CalroVel;component/Resources/icon_zan_normal_s1.png";
                    }
                }
                // Queued whether or not the vote request succeeded. It re-reads the reply so the
                // teacher label can appear or go after the vote.
                if (!string.IsNullOrEmpty(question_id))
                {
                    if (imageButton.Parent is StackPanel footerPanel)
                    {
                        this.Dispatcher.BeginInvoke(new Action<string, string, StackPanel>((string id, string rId, StackPanel p) =>
                        {
                            try
                            {
                                // The page the reply's row came from is fetched: the row (footer,
                                // its grid, the content panel, the row) sits at index / page size.
                                // A reply that is not on that page is left unchanged.
                                var page_req = new Models.MyQuestionAndReply.GetMyReplyList.Request()
                                {
                                    Uuid = id,
                                    Page = replay_list.Children.IndexOf(((p.Parent as FrameworkElement).Parent as FrameworkElement).Parent as UIElement) / replyPageSize,
                                    Size = replyPageSize,
                                };
                                var page_resp = RestManager.CallRest<Models.MyQuestionAndReply.GetMyReplyList.Request, Models.MyQuestionAndReply.GetMyReplyList.Response>(page_req, page_req.RespType);
                                if (page_resp != null && page_resp.Code == 200 && page_resp.Body.ReplyList?.Content != null)
                                {
                                    var r = page_resp.Body.ReplyList.Content.Find((reply) => { return reply.UserCheck?.ReplyId == rId; });
                                    if (r == null)
                                    {
                                        return;
                                    }
                                    // Three footer children means no teacher label, four means it
                                    // is there. The label is added when the reply now qualifies
                                    // and is missing, and removed when it no longer qualifies. Any
                                    // other count leaves the footer alone.
                                    int index = p.Children.Count;
                                    if (r.BookQuestionImg.IsTeacherUp == true && r.BookQuestionImg.Ups > 0)
                                    {
                                        if (index == 3)
                                        {
                                            var sp = new TextBlock()
                                            {
                                                Text = "老师点赞",
                                                Margin = new Thickness(0, 3, 10, 0),
                                                FontSize = 12,
                                                Foreground = new SolidColorBrush(Color.FromRgb(48, 152, 63)),
                                            };
                                            p.Children.Insert(0, sp);
                                        }

                                    }
                                    else
                                    {
                                        if (index == 4)
                                        {
                                            p.Children.RemoveAt(0);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex);
                            }
                        }), question_id, reply_ID, footerPanel);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void replyViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only downward scrolling pages. A new page is loaded when the floored offset equals
            // the one from the previous downward tick, which means the view could not scroll
            // further. At the bottom, the first tick records the offset and the second loads the
            // next page.
            if (e.Delta < 0)
            {
                ScrollViewer scrollViewer = sender as ScrollViewer;
                decimal old_offsetY = offsetY;
                offsetY = Math.Floor(new decimal(scrollViewer.VerticalOffset));
                if (old_offsetY == offsetY)
                {
                    // Appends without clearing, using the sort carried in the selected sort item's
                    // Tag, so paging keeps the current order.
                    LoadReplyList(sortway:(replySort.SelectedItem as ComboBoxItem)?.Tag?.ToString(),IsReload:false);
                }
            }
        }
        /// <summary>
        /// Last floored offset seen by the wheel handler. It starts at -1 so the first tick never
        /// loads, and only that handler sets it.
        /// </summary>
        decimal offsetY = -1;

        private void SortChangeEvent(object sender, SelectionChangedEventArgs e)
        {
            // Changing the sort drops pending image work and reloads replies from page 0 in the
            // new order. The list is cleared first because IsReload is true.
            ComboBoxItem select = replySort.SelectedItem as ComboBoxItem;
            if (select != null)
            {
                ClearStack();
                string sortWay = select.Tag?.ToString();
                replyPage = 0;
                LoadReplyList(null, sortWay, true);
            }
        }
        private void OnClickPreview(object sender, MouseButtonEventArgs e)
        {
            ImageViewer.IsOpen = false;
        }

        /// <summary>
        /// FIFO queue of Images waiting for a download or a cache load. Enqueue, dequeue and clear
        /// all take its lock, and it is created on the first Loaded event.
        /// </summary>
        private Queue<Image> Stacks;
        /// <summary>
        /// Wakes the download thread after an enqueue. It starts signalled, so the thread's first
        /// wait passes at once.
        /// </summary>
        AutoResetEvent autoEvent;

        /// <summary>
        /// Starts a single background download thread. Being a background thread, it does not keep
        /// the process alive at exit.
        /// </summary>
        private void StartImageQueue()
        {
            Stacks = new Queue<Image>();
            autoEvent = new AutoResetEvent(true);
            Thread work = new Thread(new ThreadStart(DownloadImage)) { Name = "下载图片", IsBackground = true };
            work.Start();
        }

        /// <summary>
        /// Loops for the life of the process, taking one Image at a time. Uncached URLs are handed
        /// to a pool task, and cached ones are loaded from disk. When the queue is empty the thread
        /// waits for ImageEnStack's signal.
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
                        // The URL is read from DataContext on the Image's own thread, since WPF
                        // objects can only be touched there.
                        string url = (string)this.Dispatcher.Invoke(new Func<Image, string>((Image i) =>
                        {
                            return (i.DataContext?.ToString());
                        }), img);
                        if (!string.IsNullOrWhiteSpace(url))
                        {
                            var fileUri = new Uri(url);
                            // Only schemes beginning with "http", so http and https, are handled,
                            // and anything else is dropped. A scheme shorter than four letters
                            // throws here, and the outer catch logs it.
                            if ("http".Equals(fileUri.Scheme.Substring(0, 4), StringComparison.CurrentCultureIgnoreCase))
                            {
                                // The cache file name is the 32-character hex MD5 of the URL, so
                                // every Image with the same URL shares one cached file.
                                string fileName = MD5Hex(url);
                                string cachedFile = System.IO.Path.Combine(ImageCachePath, fileName);
                                if (!Directory.Exists(ImageCachePath))
                                {
                                    Directory.CreateDirectory(ImageCachePath);
                                }
                                try
                                {


                                    // The download runs on a pool task and queues the image again
                                    // once the file is there. The next pass then finds the file and
                                    // loads it from the cache.
                                    if (!File.Exists(cachedFile))
                                    {
                                        //下载
                                        Task.Factory.StartNew(() =>
                                        {
                                            HttpDownloadFile(url, cachedFile);
                                            if (File.Exists(cachedFile))
                                            {
                                                ImageEnStack(img);
                                            }
                                        });
                                    }
                                    else//缓存加载
                                    {
                                        // The file is already cached, so it is decoded straight
                                        // from disk with no network call.
                                        LoadLocalImage(img, cachedFile);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failure while starting a download or loading from cache
                                    // deletes that cache file, so the next request downloads it
                                    // again.
                                    logger.Error(e);
                                    //删除缓存
                                    File.Delete(cachedFile);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e);
                }

                // Waits only when the queue is empty. Because ImageEnStack signals after every
                // enqueue and the event stays set until consumed, an enqueue between the check and
                // the wait still wakes the thread.
                if (Stacks.Count <= 0)
                {
                    autoEvent.WaitOne();
                }

            }
        }
        /// <summary>
        /// Copies the response body to path in 1 KB chunks and returns path. The body goes to a file
        /// of its own first and is moved to path once complete, so a broken or concurrent download
        /// never leaves a partial file in the cache; an IOException drops that file.
        /// </summary>
        public string HttpDownloadFile(string url, string path)
        {
            // Temporary name: the cache path plus a dot and a 32-hex GUID, unique to each call.
            string part = path + "." + Guid.NewGuid().ToString("N");
            try
            {
                var myReq = WebRequest.Create(url) as HttpWebRequest;
                // Timeout is in milliseconds, so a request may take up to 50 seconds before
                // failing.
                myReq.Timeout = 50000;
                myReq.KeepAlive = false;
                using (Stream stream = (myReq.GetResponse() as HttpWebResponse).GetResponseStream())
                {
                    // Each download writes its own file, so parallel downloads of one URL do not
                    // mix.
                    using (var fs = new FileStream(part, FileMode.OpenOrCreate, FileAccess.Write, System.IO.FileShare.ReadWrite))
                    {
                        // FileMode 是如果文件不存在则创建文件，如果存在则打开文件。
                        byte[] buff = new byte[1024];
                        int read = stream.Read(buff, 0, buff.Length);
                        while (read > 0)
                        {
                            fs.Write(buff, 0, read);
                            read = stream.Read(buff, 0, buff.Length);
                        }
                    }
                    // File.Move throws IOException when the target already exists, for example
                    // when another download of the same URL finished first. The catch then deletes
                    // this copy.
                    File.Move(part, path);

                }
            }
            catch (IOException)
            {
                //多线程竞争写可能抛异常
                //推断为已经存在
                // A broken read lands here too; either way the unfinished file is dropped.
                File.Delete(part);
            }
            // Returns path whether or not the file was written, so callers check File.Exists.
            // Exceptions other than IOException propagate to the caller.
            return path;
        }
        /// <summary>
        /// Drops images that are queued but not yet taken. Downloads already running still finish
        /// and re-queue their Image, which LoadLocalImage skips once it has left the view.
        /// </summary>
        private void ClearStack()
        {
            lock (Stacks)
            {
                Stacks.Clear();
            }
        }
        /// <summary>
        /// Can be called from any thread. The enqueue and the signal happen under the same lock
        /// that DownloadImage and ClearStack use.
        /// </summary>
        private void ImageEnStack(Image img)
        {
            lock (Stacks)
            {
                Stacks.Enqueue(img);
                autoEvent.Set();
            }
        }

        private void LoadLocalImage(Image img, string FileName)
        {
            // An image without a parent has been removed from the view, so nothing is loaded.
            // This runs on the download thread, so Parent is read on the image's own thread.
            if (img == null || img.Dispatcher.Invoke(() => img.Parent) == null)
            {
                return;
            }
            // A short-lived thread only posts the work. The decode and every property change run
            // on the Image's own dispatcher.
            new Thread(new ThreadStart(() => {
                img.Dispatcher.BeginInvoke(new Action<Image, string>((Image i, string fileName) =>
                {
                    try
                    {
                        BitmapImage BitMap = new BitmapImage();
                        BitMap.BeginInit();
                        BitMap.UriSource = new Uri(fileName);
                        // Decodes at 75 pixels wide to keep the bitmap small. Image_PreviewEvent
                        // reloads the full-size file when the preview is opened.
                        BitMap.DecodePixelWidth = 75;
                        BitMap.EndInit();
                        i.Source = BitMap;
                        // Tiles marked "x" keep the decoded ratio inside 75x75. A 300x600 source
                        // decodes to 75x150, so the width becomes 75*75/150 = 37.5, and a left
                        // margin of 18.75 centres it. A wide picture gets a reduced height
                        // instead, and a bottom margin lifts it to the middle of its
                        // bottom-aligned slot.
                        if (i.Tag?.ToString() == "x")
                        {

                            if (BitMap.PixelHeight > BitMap.PixelWidth)
                            {

                                double from = i.Width;
                                i.Width = (i.Height * BitMap.PixelWidth) / BitMap.PixelHeight;
                                i.Margin = new Thickness((from - i.Width) / 2, i.Margin.Top, i.Margin.Right, i.Margin.Bottom);
                            }
                            else
                            {
                                double from = i.Height;
                                i.Height = (i.Width * BitMap.PixelHeight) / BitMap.PixelWidth;
                                i.Margin = new Thickness(i.Margin.Left, i.Margin.Top, i.Margin.Right, (from - i.Height) / 2);
                            }


                        }
                        // Inside a tile grid, loading clears the grey background and stops and
                        // removes the spinner. Images whose parent is not a Grid skip this.
                        if (i.Parent != null)
                        {
                            if (i.Parent is Grid)
                            {
                                Grid parent = i.Parent as Grid;
                                parent.Background= new SolidColorBrush(Colors.Transparent);
                                foreach (var item in parent.Children)
                                {
                                    if (item is WaitingProgress)
                                    {
                                        (item as WaitingProgress).Stop();
                                        parent.Children.Remove(item as WaitingProgress);
                                        break;
                                    }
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
        /// Uppercase hex of the MD5 of the UTF-8 bytes, two characters per byte, so always 32
        /// characters. It is used here only as a cache file name.
        /// </summary>
        private string MD5Hex(string content)
        {

            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
            byte[] buffers = provider.ComputeHash(Encoding.UTF8.GetBytes(content));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in buffers)
            {
                sb.AppendFormat("{0:X2}", b);
            }
            return sb.ToString();
        }
    }
}
