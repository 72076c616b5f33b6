/*
 * Loading overlay that spins an image while visible and can switch to a completion state before
 * hiding itself. A DispatcherTimer, started and stopped by IsVisibleChanged, turns the image 45
 * degrees per tick. Show resets the image and the LoadingInfo text before making the overlay
 * visible. Complete runs through Delay: after 2 seconds it stops the spin and shows the completion
 * image with CompleteInfo, and 1 second later it collapses the overlay.
 */
using BookUI.WPF.Controls;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BookReader.WPF.Dialog
{
    public partial class Loading : UserControl, DialogControl
    {
        public string LoadingInfo { get; set; }
        public string CompleteInfo { get; set; }
        private System.Windows.Threading.DispatcherTimer timer;
        private double m_Angle = 0;
        public Loading()
        {
            InitializeComponent();
            InitTimer();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Visibility == System.Windows.Visibility.Visible)
            {
                timer.Start();
            }
            else
            {
                timer.Stop();
            }
        }

        private void InitTimer()
        {
            timer = new System.Windows.Threading.DispatcherTimer();
            // At 80 ms per 45-degree step, the image makes a full turn every 8 ticks, which is 640
            // ms.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 80);
            timer.Tick += Timer_Tick;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            m_Angle += 45;
            // Keeps the angle between 0 and 315: 315 + 45 = 360 wraps to 0.
            m_Angle %= 360;
           
                // Rotates about the image centre, taken from its current rendered size.
                LoadingImage.RenderTransform = new RotateTransform(m_Angle, LoadingImage.ActualWidth / 2, LoadingImage.ActualHeight / 2);
        }

        private void ResetImage()
        {
            LoadingImage.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/share/img_loading.png", UriKind.Relative));
            LoadingImage.RenderTransform = new RotateTransform(0, LoadingImage.ActualWidth / 2, LoadingImage.ActualHeight / 2);
            LoadingMessage.Text = LoadingInfo;
            m_Angle = 0;
        }

        /// <summary>
        /// 显示加载框
        /// </summary>
        public void Show()
        {
            ResetImage();
            if (Visibility != Visibility.Visible)
            {
                Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// 关闭加载框
        /// </summary>
        public void Close()
        {
            if (Visibility != Visibility.Collapsed)
            {
                Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 完成
        /// </summary>
        public void Complete()
        {
            // The completion state appears 2 s after the call, and the overlay closes 1 s later, 3
            // s in all.
            Delay(() =>
            {
                timer.Stop();
                ResetImage();
                LoadingImage.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/share/img_complete_s1.png", UriKind.Relative));
                LoadingMessage.Text = CompleteInfo;
                Delay(() =>
                {
                    Close();
                }, 1);
            }, 2);
        }

        /// <summary>
        /// 延时操作
        /// </summary>
        /// <param name="action"></param>
        /// <param name="delay"></param>
        private void Delay(Action action, double delay)
        {
            new Thread(() =>
            {
                // The wait runs on a new thread so the UI stays responsive. The delay is in
                // seconds, so 2 becomes 2000 ms.
                Thread.Sleep((int)(delay * 1000));
                // BeginInvoke queues the action on the control's dispatcher because the timer and
                // the elements belong to the UI thread.
                this.Dispatcher.BeginInvoke(action);
            }).Start();
        }
    }
}
