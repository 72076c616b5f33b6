/*
 * Form for composing a topic from text, up to nine picked images and a set of checked classes or
 * students, which it hands to the OnSubmit callback. Show and Close toggle the control and its
 * MainPage and LoadingPage panels, and Close also wipes the inputs and resets the loading
 * indicator. On submit the input is validated, and the loading page shows a spinner driven by a
 * DispatcherTimer. Two delayed steps on background threads then post back to the dispatcher: after
 * one second a completion image and text appear, and two seconds later the arguments are captured,
 * the form closes and OnSubmit runs.
 */
using BookUI.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using BookReader.WPF.Handler;
using System.Threading;
using NLog;
using System.Windows.Threading;
using System.Windows.Media;
using BookReader.WPF.Entity;
using BookReader.WPF.Utils;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace BookReader.WPF.Dialog
{
    /// <summary>
    /// Interaction logic for EditTopic.xaml
    /// </summary>
    public partial class EditTopic : UserControl, DialogControl
    {
        /// <summary>
        /// Compared with "1": that value builds class checkboxes and makes a class selection
        /// mandatory; any other value, null included, loads the student list.
        /// </summary>
        public string UserType { get; set; }
        public List<GradeClass> GradeClasses { get; set; }
        /// <summary>
        /// File paths of the chosen images, in the same order as the Image elements in pic_list;
        /// used to reject duplicates and copied into TopicArgs.Images.
        /// </summary>
        private List<string> PicList;
        private DispatcherTimer timer;

        /// <summary>
        /// Invoked on the UI thread after the form has closed, with the captured TopicArgs.
        /// </summary>
        public Action<TopicArgs> OnSubmit;

        public static Logger logger = LogManager.GetLogger("TestApp.WPF.Dialog.EditTopic");

        public EditTopic()
        {
            InitializeComponent();
            PicList = new List<string>();
            InitTimer();
        }

        public void Show()
        {

            this.Visibility = Visibility.Visible;
            MainPage.Visibility = Visibility.Visible;
            LoadingPage.Visibility = Visibility.Hidden;
        }

        public void Close()
        {
            this.Visibility = Visibility.Hidden;
            MainPage.Visibility = Visibility.Visible;
            LoadingPage.Visibility = Visibility.Hidden;
            ClearData();
            ResetImage();
        }

        /// <summary>
        /// 初始化加载图标旋转计时器
        /// </summary>
        private void InitTimer()
        {
            timer = new DispatcherTimer();
            // Each 80 ms tick turns the image 45 degrees, so one full turn takes eight ticks, or
            // 640 ms.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 80);
            timer.Tick += Timer_Tick;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            m_Angle += 45;
            // Keeps the angle below 360: 315 + 45 = 360 wraps to 0.
            m_Angle = m_Angle % 360;
            // Rotates around the centre of the image as currently laid out.
            ShareImage.RenderTransform = new RotateTransform(m_Angle, ShareImage.ActualWidth / 2, ShareImage.ActualHeight / 2);
        }

        /// <summary>
        /// Restores the spinner image, zero rotation, the 0% progress text and the stored angle, so
        /// the next submission starts from the same state.
        /// </summary>
        private void ResetImage()
        {
            ShareImage.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/share/img_loading.png", UriKind.Relative));
            ShareImage.RenderTransform = new RotateTransform(0, ShareImage.ActualWidth / 2, ShareImage.ActualHeight / 2);
            ShareInfo.Text = "正在提交中...0%";
            m_Angle = 0;
        }

        /// <summary>
        /// Payload passed to OnSubmit; Button_Click sets Page to 0, and Classes holds the
        /// DataContext strings of the checked boxes.
        /// </summary>
        public  class TopicArgs
        {
            public int Page { get; set; }
            public string Content { get; set; }
            public List<string> Images { get; set; }
            public List<string> Classes { get; set; }
        }

        public void ClearData()
        {
            content.Text = "";
            // The last child of pic_list is the add button, so removing Count - 1 children from
            // index 0 keeps it; when only the button is present the range is empty.
            pic_list.Children.RemoveRange(0, pic_list.Children.Count - 1);
            // Each child is cast to CheckBox; both list builders add only CheckBoxes.
            foreach (object cb in class_list.Children)
                (cb as CheckBox).IsChecked = false;
            PicList.Clear();
            addBtn.Visibility = Visibility.Visible;
            // The custom format "0/9" prints the image count followed by /9; for example 3 images
            // give 3/9.
            CountLabel.Text = (pic_list.Children.Count-1).ToString("0/9");
        }

        /// <summary>
        /// One checkbox per GradeClass, labelled with FullClassName, its ClassId in DataContext for
        /// GetSelectClass. GradeClasses must be set before the control loads.
        /// </summary>
        private void LoadClassInfo()
        {
            class_list.Children.Clear();
            foreach (Entity.GradeClass gc in GradeClasses)
            {
                CheckBox cb = new CheckBox()
                {
                    Content = gc.FullClassName,
                    DataContext = gc.ClassId
                };
                class_list.Children.Add(cb);
            }
        }

        /// <summary>
        /// Builds the student checkbox list; nothing is added while ConstantType.ClassId is null,
        /// and errors are logged instead of thrown.
        /// </summary>
        private void LoadStudentList()
        {
            try
            {
                class_list.Children.Clear();
                if (ConstantType.ClassId == null)
                    return;
                CheckBox cb = new CheckBox();
                cb.Content = "小明";
                cb.DataContext = "2";
                class_list.Children.Add(cb);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// Collects the DataContext of each checked box as a string (the ClassId in class mode);
        /// children that are not CheckBoxes are skipped, and a null DataContext adds a null entry.
        /// </summary>
        private List<string> GetSelectClass()
        {
            List<string> ClassList = new List<string>();

            foreach (object obj in class_list.Children)
            {
                CheckBox cb = obj as CheckBox;

                if (cb != null && cb.IsChecked == true)
                {
                    ClassList.Add(cb.DataContext?.ToString());
                }
            }
            return ClassList;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each validation failure shows a message and leaves the form on its main page.
                if (string.IsNullOrWhiteSpace(content.Text))
                {
                    ShowMessage("请输入话题内容");
                    return;
                }
                var selClass = GetSelectClass();
                // An empty selection is rejected only when UserType is "1".
                if (selClass.Count <= 0 && UserType == "1")
                {
                    ShowMessage("请选择班级");
                    return;
                }
                // Switches to the loading page and starts the spinner before the delayed steps
                // run.
                MainPage.Visibility = Visibility.Hidden;
                LoadingPage.Visibility = Visibility.Visible;
                timer.Start();
                // First delayed step, one second later on the dispatcher: stops the spinner and
                // shows the completion image and text.
                Invoke(() =>
                {
                    timer.Stop();
                    // ResetImage also restores the spinner source and the 0% text, which the next
                    // lines overwrite; what remains from it here is the zero rotation.
                    ResetImage();
                    ShareInfo.Text = "正在提交中...100%";
                    ShareImage.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/share/img_complete_s1.png", UriKind.Relative));
                    ShareInfo.Text = "提交成功";
                    // Second step, two seconds after the first, so the success state stays visible
                    // before the form closes.
                    Invoke(() =>
                    {
                        // Read before Close, which clears the text box and PicList.
                        TopicArgs topic = new TopicArgs()
                        {
                            Page = 0,
                            Content = content.Text,
                            Images = PicList.ToList(),
                            Classes = selClass
                        };
                        Close();
                        // The callback runs after Close, so a handler finds the form already
                        // hidden and cleared.
                        OnSubmit?.Invoke(topic);

                    }, 2);
                }, 1);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Invoke(() =>
                {
                    Close();
                });
            }
        }

        private void ShowMainPage()
        {
            MainPage.Visibility = Visibility.Visible;
            ResetImage();
            LoadingPage.Visibility = Visibility.Hidden;
        }

        private void Close_btnClick(object sender, RoutedEventArgs e)
        {
            Close();
            // Close resets the image but leaves the timer alone; stopping it here halts a spinner
            // started by a submit that is still pending.
            timer.Stop();
            ResetImage();
        }

        /// <summary>
        /// BeginInvoke queues the action on the UI thread and returns at once, so it can be called
        /// from any thread.
        /// </summary>
        private void Invoke(Action action)
        {
            Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// The delay is in seconds: a new thread sleeps delay * 1000 ms (1 gives 1000 ms) and then
        /// posts the action, so the UI thread is never blocked.
        /// </summary>
        private void Invoke(Action action, double delay)
        {
            new Thread(() =>
            {
                Thread.Sleep((int)(delay * 1000));
                Invoke(action);
            }).Start();
        }

        //添加图片
        private void AddPic_btnClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openfile = new OpenFileDialog();
            openfile.Multiselect = true;
            openfile.Title = "请选择图片";
            openfile.Filter = "图像文件(*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.jpe;*.png|JPEG 文件交换格式(*.jpg;*.jpeg)|*.jpg;*.jpeg;*.jpe|可移植网络图形(*.png)|*.png";
            if (openfile.ShowDialog() == DialogResult.OK)
            {
                if (openfile.FileNames != null)
                {
                    foreach (string file in openfile.FileNames)
                    {
                        // pic_list holds the images plus the add button, so 10 children means nine
                        // images, and any further selected files are ignored.
                        if (pic_list.Children.Count >= 10)
                            break;
                        // Duplicates are detected by exact path string match.
                        if (!PicList.Contains(file))
                        {
                            PicList.Add(file);

                            Image img = new Image();
                            // BitmapImage needs an absolute URI; OpenFileDialog returns full
                            // paths.
                            img.Source = new BitmapImage(new Uri(file));
                            // DataContext carries the path so that a click can remove the matching
                            // PicList entry.
                            img.DataContext = file;
                            img.Width = 36;
                            img.Cursor = Cursors.Hand;
                            img.Height = 36;
                            img.Margin = new Thickness(13, 0, 0, 0);
                            img.Stretch = Stretch.Fill;
                            img.PreviewMouseLeftButtonUp += Image_PreviewMouseLeftButtonUp;

                            // Inserted just before the add button, which stays the last child.
                            pic_list.Children.Insert(pic_list.Children.Count - 1, img);
                            // Hides the add button once nine images are present.
                            if (pic_list.Children.Count >= 10)
                                addBtn.Visibility = Visibility.Hidden;
                            CountLabel.Text = (pic_list.Children.Count - 1).ToString("0/9");
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Clicking a thumbnail removes it from both PicList and the panel and shows the add button
        /// again, since the count is now below nine.
        /// </summary>
        private void Image_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var image = sender as Image;
            if (image != null)
            {
                PicList.Remove(image.DataContext?.ToString());
                pic_list.Children.Remove(image);
                addBtn.Visibility = Visibility.Visible;
                CountLabel.Text = (pic_list.Children.Count - 1).ToString("0/9");
            }
        }

        //伸缩图片显示栏
        private void Switch_PicBar(object sender, RoutedEventArgs e)
        {
            // Hiding the picture bar moves the submit button down 73 units and showing it moves it
            // back up, so the two branches must stay paired.
            if (Pic_View.Visibility == Visibility.Visible)
            {
                Pic_View.Visibility = Visibility.Hidden;
                cSubmit.Margin = new Thickness(cSubmit.Margin.Left, cSubmit.Margin.Top + 73, cSubmit.Margin.Right, cSubmit.Margin.Bottom);
            }
            else
            {
                Pic_View.Visibility = Visibility.Visible;
                cSubmit.Margin = new Thickness(cSubmit.Margin.Left, cSubmit.Margin.Top - 73, cSubmit.Margin.Right, cSubmit.Margin.Bottom);
            }
        }

        private void content_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TipLabel acts as a placeholder, shown only while the text box is empty.
            if ((sender as TextBox).Text.Length == 0)
                TipLabel.Visibility = Visibility.Visible;
            else
                TipLabel.Visibility = Visibility.Hidden;
        }

        private void ShowMessage(string Message)
        {
            // Queued on the dispatcher, so the message box opens after the current handler
            // finishes.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageDialog.Show(Message);
            }));
        }

        /// <summary>
        /// Runs on every load and rebuilds the checkbox list according to UserType.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (UserType != "1")
            {
                LoadStudentList();
                SelectLabel.Text = "选择要提醒的同学";
            }
            else
            {
                SelectLabel.Text = "选择班级";
                LoadClassInfo();
            }
        }

        /// <summary>
        /// Current spinner rotation in degrees, from 0 to 315 in steps of 45.
        /// </summary>
        private double m_Angle;
    }
}
