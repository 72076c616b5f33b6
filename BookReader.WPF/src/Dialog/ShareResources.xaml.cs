/*
 * Three-page panel for choosing a chapter's annotations and the classes to share them with.
 * Loading turns the AnnotInfo records for ChapterId into check boxes, whose Checked and Unchecked
 * handlers keep SelectSources and the running count and size text in step with a 60 MB limit. The
 * next button moves from page 1 to page 2 once something is selected within the limit. Submitting
 * with at least one class shows page 3 with a spinning image and, 2 seconds later, the outcome.
 * Close returns to page 1, empties the lists and resets the image and the select-all boxes.
 */
using BookCore.Entity;
using BookCore.Util;
using BookReader.WPF.Entity;
using BookUI.WPF.Controls;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Util;

namespace BookReader.WPF.Dialog
{
    public partial class ShareResources : UserControl, DialogControl
    {
        public static Logger logger = LogManager.GetLogger("TestApp.WPF.Dialog.ShareResources");
        /// <summary>
        /// 60 × 1024 × 1024 = 62,914,560. Sizes are summed as bytes, and a total exactly equal to
        /// this still passes.
        /// </summary>
        private static readonly decimal MAXIMUM_SHARE_SIZE = 60 * 1024 * 1024;
        /// <summary>
        /// Holds the AnnotInfo (Tag) of each checked item, whose Size the 60 MB limit sums. The
        /// boxes of one Pics entry share an AnnotInfo, and Remove takes out only one copy.
        /// </summary>
        private List<AnnotInfo> SelectSources = new List<AnnotInfo>();
        /// <summary>
        /// Select-all boxes that were clicked, kept so Close can uncheck them again.
        /// </summary>
        private List<CheckBox> AllCheck = new List<CheckBox>();
        /// <summary>
        /// Unit names indexed by FormatSize, one step per division by 1024; TB is the largest.
        /// </summary>
        private static readonly string[] SizeUnits = { "Byte", "KB", "MB", "GB", "TB" };

        public int Page { get; set; }
        public string BookId { get; set; }
        public string ChapterId { get; set; }
        public List<GradeClass> GradeClasses { get; set; }

        System.Windows.Threading.DispatcherTimer timer;


        public ShareResources()
        {
            InitializeComponent();
            SelectSources.Clear();
            AllCheck.Clear();
            InitTimer();
        }

        /// <summary>
        /// 加载本地分享资源
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadLocalResources();
            LoadClassInfo();
        }

        /// <summary>
        /// 加载班级信息
        /// </summary>
        private void LoadClassInfo()
        {
            class_list.Children.Clear();
            // A null GradeClasses makes the loop throw. The exception is logged and the class list
            // stays empty.
            try
            {
                foreach (var o in GradeClasses)
                {
                    // Each class box keeps its ClassId in DataContext, which GetSelectClass reads
                    // back.
                    CheckBox cb = new CheckBox()
                    {
                        Content = o.FullClassName,
                        DataContext = o.ClassId,
                    };
                    class_list.Children.Add(cb);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 加载本地资源
        /// </summary>
        private void LoadLocalResources()
        {
            // Clearing first stops repeated loads from duplicating boxes, since both Window_Loaded
            // and Show call this. It also resets the selection and its tip text.
            ClearData();

            // Only the keys are used, as the set of single-file types that get one box labelled
            // with RealName. Type must match a key exactly, including case.
            Dictionary<String, bool> fileTypes = new Dictionary<string, bool>();
            fileTypes["Audio"] = false;
            fileTypes["Image"] = false;
            fileTypes["Pdf"] = false;
            fileTypes["Ppt"] = false;
            fileTypes["Txt"] = false;
            fileTypes["Video"] = false;
            fileTypes["Word"] = false;
            //读取数据库信息
            List<AnnotInfo> annotInfos = AnnotInfoUtil.Instance.GetAnnotInfosByChapterId(this.ChapterId);
            // With no records, the panels stay empty.
            if (annotInfos == null || annotInfos.Count == 0)
            {
                return;
            }
            foreach (AnnotInfo annotInfo in annotInfos)
            {
                if (fileTypes.ContainsKey(annotInfo.Type))
                {
                    AddCheckBoxItem(Resource_Item_01, annotInfo.RealName,annotInfo);
                }
                else if (annotInfo.Type == "Pics")
                {
                    // Pics records get one box per RealNames entry, all tagged with the same
                    // AnnotInfo, but only when RealName is non-empty.
                    if (!string.IsNullOrEmpty(annotInfo.RealName))
                    {
                        for (int i = 0; i < annotInfo.RealNames.Length; i++)
                        {
                            AddCheckBoxItem(Resource_Item_01, annotInfo.RealNames[i], annotInfo);
                        }
                    }
                }
                else if (annotInfo.Type == "Mark")
                {
                    // Mark records show their text in the third panel, cut to 25 characters plus
                    // "..." when longer, so a 30-character text shows its first 25.
                    AddCheckBoxItem(Resource_Item_03, annotInfo.Text.Length > 25 ? annotInfo.Text.Substring(0, 25) + "..." : annotInfo.Text,annotInfo);
                }
            }
        }

        /// <summary>
        /// 加载批注标签
        /// </summary>
        /// <param name="p"></param>
        /// <param name="name"></param>
        private void AddCheckBoxItem(Panel p, string name,AnnotInfo ai)
        {
            // Empty labels get no box, so such records can't be selected.
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            CheckBox checkBox = new CheckBox()
            {
                Content = name,
            };
            // The Tag carries the record that Item_Checked and Item_Unchecked add to or remove
            // from SelectSources.
            checkBox.Tag = ai;
            p.Children.Add(checkBox);
        }

        private void InitTimer()
        {
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 80);
            timer.Tick += Timer_Tick;
        }

        private double m_Angle = 0;

        private void Timer_Tick(object sender, EventArgs e)
        {
            m_Angle += 45;
            m_Angle %= 360;
            // Same spin as the loading overlay: 45 degrees per 80 ms tick about the image centre.
            ShareImage.RenderTransform = new RotateTransform(m_Angle, ShareImage.ActualWidth / 2, ShareImage.ActualHeight / 2);
        }




        public void Show()
        {
            LoadLocalResources();
            this.Visibility = System.Windows.Visibility.Visible;
        }

        public void Close()
        {
            this.Visibility = System.Windows.Visibility.Collapsed;
            // Returns to the first page so the next Show starts at selection.
            Page_01.Visibility = Visibility.Visible;
            Page_02.Visibility = Visibility.Collapsed;
            Page_03.Visibility = Visibility.Collapsed;
            ClearData();
            ResetImage();
            if (AllCheck.Count > 0)
            {
                // Unchecks the remembered select-all boxes from a copy of the list, then empties
                // the list so none are carried into the next opening.
                new List<CheckBox>(AllCheck).ForEach(c => c.IsChecked = false);//false为全部不选
                AllCheck.Clear();
            }
        }

        public void ClearData()
        {
            Resource_Item_01.Children.Clear();
            Resource_Item_02.Children.Clear();
            Resource_Item_03.Children.Clear();
            SelectSources.Clear();
            // The 0 in the custom format is replaced by the count. With nothing selected,
            // FormatSize(0) gives "0Byte".
            Select_Tip.Text = SelectSources.Count.ToString("已选择0条，共") + FormatSize(0);
            Select_Alarm.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_btnClick(object sender, RoutedEventArgs e)
        {
            Close();
            timer.Stop();
            ResetImage();
        }

        /// <summary>
        /// 下一步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // BeginInvoke defers the check until the current click has been handled.
            Invoke(() =>
            {
                if (SelectSources.Count <= 0)
                {
                    MessageDialog.Show("请选择需要分享的资源");
                    return;
                }
                //判断是否超过60M
                if (SelectSources.Sum(source => (decimal?)source?.Size) > MAXIMUM_SHARE_SIZE)
                {
                    MessageDialog.Show("分享的资源最大不超出60MB");
                    return;
                }
                Page_01.Visibility = Visibility.Collapsed;
                Page_02.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// 全选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AllSelect_CbClick(object sender, RoutedEventArgs e)
        {
            // The select-all box's Tag names the panel to fill. Without a Tag, nothing happens.
            string tag = (sender as CheckBox).Tag?.ToString();
            if (string.IsNullOrEmpty(tag))
            {
                return;
            }
            AllCheck.Add((sender as CheckBox));
            try
            {
                // Setting IsChecked raises Checked only for boxes that were not already checked. A
                // missing panel or a child that isn't a CheckBox throws; the error is logged, and
                // boxes already set stay checked.
                foreach (var item in (this.FindName(tag) as WrapPanel).Children)
                {
                    (item as CheckBox).IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 全取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AllUnselect_CbClick(object sender, RoutedEventArgs e)
        {
            string tag = (sender as CheckBox).Tag?.ToString();
            if (string.IsNullOrEmpty(tag))
            {
                return;
            }
            AllCheck.Remove((sender as CheckBox));
            try
            {
                // Mirror of select-all: each box that changes raises Unchecked.
                foreach (var item in (this.FindName(tag) as WrapPanel).Children)
                {
                    (item as CheckBox).IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void ResetImage()
        {
            // Restores the loading image at angle 0 with progress 0%, the state page 3 starts
            // from.
            ShareImage.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/share/img_loading.png", UriKind.Relative));
            ShareImage.RenderTransform = new RotateTransform(0, ShareImage.ActualWidth / 2, ShareImage.ActualHeight / 2);
            ShareInfo.Text = "分享中...0%";
            m_Angle = 0;
        }


        /// <summary>
        /// 提交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // At least one class must be checked before page 3 is shown.
                if (GetSelectClass().Count <= 0)
                {
                    Invoke(() =>
                    {
                        MessageDialog.Show("请选择分享的班级!");
                    });
                    return;
                }
                Page_02.Visibility = Visibility.Collapsed;
                Page_03.Visibility = Visibility.Visible;
                timer.Start();

                bool RespResult = true;

                // Runs 2 s later on the UI thread. When RespResult is true, the complete image
                // shows and the panel closes 2 s after that. Otherwise the error image shows, and
                // 0.6 s later page 2 returns.
                Invoke(() =>
                {
                    timer.Stop();
                    ResetImage();
                    if (RespResult)
                    {
                        ShareInfo.Text = "分享中...100%";
                        Remark.Text = "";
                        ShareImage.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/share/img_complete_s1.png", UriKind.Relative));
                        ShareInfo.Text = "分享成功";
                        Invoke(() =>
                        {
                            Close();
                        }, 2);
                    }
                    else
                    {
                        ShareImage.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/share/img_error_s1.png", UriKind.Relative));
                        ShareInfo.Text = "分享失败";
                        Invoke(() =>
                        {
                            Page_03.Visibility = Visibility.Collapsed;
                            Page_02.Visibility = Visibility.Visible;
                            ResetImage();
                            Page_01.Visibility = Visibility.Collapsed;
                        }, 0.6);
                    }
                }, 2);

               
            }
            catch (Exception exception)
            {
                // Any exception while switching pages is logged, and the panel closes.
                logger.Error(exception);
                Invoke(() =>
                {
                    Close();
                });
            }
        }

        private void Invoke(Action action)
        {
            // Queues the action on the UI dispatcher and returns without waiting.
            this.Dispatcher.BeginInvoke(action);
        }

        private void Invoke(Action action, double delay)
        {
            // Sleeps on a new thread for the delay in seconds (0.6 becomes 600 ms), then queues
            // the action, so the UI keeps running meanwhile.
            new Thread(() =>
            {
                Thread.Sleep((int)(delay * 1000));
                Invoke(action);
            }).Start();
        }
        class Resp
        {
            public class Body
            {

            }

            public string Message { set; get; }

            public int Code { set; get; }


        }

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Back_btnClick(object sender, RoutedEventArgs e)
        {
            // Returns to the selection page without changing what is checked.
            Page_01.Visibility = Visibility.Visible;
            Page_02.Visibility = Visibility.Collapsed;
        }



        /// <summary>
        /// 添加到已选列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_Checked(object sender, RoutedEventArgs e)
        {

            try
            {
                CheckBox cb = sender as CheckBox;
                // A null Tag is still added: it raises Count but adds nothing to the size. Each
                // box of a Pics record adds the shared record again, so three boxes of a 2 MB
                // record sum to 6 MB.
                SelectSources.Add(cb.Tag as AnnotInfo);

                decimal sum = SelectSources.Sum(source => (decimal?)source?.Size)??0 ;
                Select_Tip.Text = SelectSources.Count.ToString("已选择0条，共") + FormatSize(sum);
                // Checking only ever shows the alarm; Item_Unchecked is what hides it.
                if (sum > MAXIMUM_SHARE_SIZE)
                {
                    Select_Alarm.Visibility = Visibility.Visible;
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception);
            }
        }

        /// <summary>
        /// 移出已选列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;


                // The total is recomputed from what remains rather than subtracted.
                SelectSources.Remove(cb.Tag as AnnotInfo);

                decimal? size = SelectSources.Sum(source => (decimal?)source?.Size);
                
                // The cast is safe because nullable Sum returns 0, not null, for an empty list.
                Select_Tip.Text = SelectSources.Count.ToString("已选择0条，共") + FormatSize((decimal)size);
                if (size > MAXIMUM_SHARE_SIZE)
                {
                    Select_Alarm.Visibility = Visibility.Visible;
                }
                else
                {
                    Select_Alarm.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception);
            }
        }
        //字节-->KB-->MB-->TB
        private string FormatSize(decimal size)
        {
            // Divides by 1024 while the value exceeds 1024 and a larger unit exists. 62,914,560
            // becomes 61,440 and then 60, shown as "60MB". Exactly 1024 stays "1024Byte", and 1536
            // gives "1.5KB".
            int order = 0;
           
            while ((size > 1024 ) && (order + 1 < SizeUnits.Length))
            {
              
                order++;
                size = size / 1024;
            }
            // The "0.##" format keeps at most two decimals and drops trailing zeros.
            string sizeText = size.ToString("0.##") + SizeUnits[order];
            return sizeText;


        }
        private List<string> GetSelectClass()
        {
            // Collects the ClassId text of each checked class box; Submit_Click uses only the
            // count.
            List<string> classList = new List<string>();
            foreach (var item in class_list.Children)
            {
                CheckBox cb = item as CheckBox;
                if (cb != null && cb.IsChecked == true)
                {
                    classList.Add(cb.DataContext?.ToString());
                }
            }
            return classList;
        }
    }
}
