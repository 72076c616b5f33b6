/*
 * Shows a short message inside a Panel and fades it out. Show builds an instance with the message,
 * owner and alignment, then ShowToast queues the work on the owner's dispatcher. There, earlier
 * Toast children of the owner are removed, this one is added, and its Opacity animates to 0 over
 * three seconds, after which it removes itself. When the owner is a Canvas, the Loaded handler
 * centres the toast along any axis whose alignment is Center. A static lock shared by all
 * instances guards the removals from the owner's children.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BookReader.WPF.Controls
{
    /// <summary>
    /// Toast.xaml 的交互逻辑
    /// </summary>
    public partial class Toast : UserControl
    {
        static NLog.Logger logger = NLog.LogManager.GetLogger(typeof(Toast).FullName);
        private Panel Owner { get; set; }
        /// <summary>
        /// These private properties hide the inherited FrameworkElement alignment properties, so
        /// setting them does not affect layout; only Toast_Loaded reads them.
        /// </summary>
        private VerticalAlignment VerticalAlignment { get; set; }
        private HorizontalAlignment HorizontalAlignment { get; set; }

        private static object toastLock = new object();

        /// <summary>
        /// Private: instances come only from Show or CreateTempToast.
        /// </summary>
        private Toast()
        {
            InitializeComponent();
            this.Loaded += Toast_Loaded;
        }

        private void Toast_Loaded(object sender, RoutedEventArgs e)
        {
            if (Owner is Canvas)
            {
                if (this.HorizontalAlignment == HorizontalAlignment.Center)
                {
                    // ActualWidth is known once the control is loaded; for example, an 800-wide
                    // canvas and a 200-wide toast give Left = 300.
                    this.SetValue(Canvas.LeftProperty, (Owner.ActualWidth - this.ActualWidth) / 2);
                }
                if (this.VerticalAlignment == VerticalAlignment.Center)
                {
                    this.SetValue(Canvas.TopProperty, (Owner.ActualHeight - this.ActualHeight) / 2);
                }
            }
        }

        private void ShowToast()
        {   
            // BeginInvoke runs the body asynchronously on the owner's UI thread, so Show returns
            // before the toast is added.
            Owner.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    //防止重叠出现
                    RemovePreToast();
                    this.Tag = "toast___1";
                    Owner.Children.Add(this);
                    Storyboard sb = new Storyboard();
                    DoubleAnimation da = new DoubleAnimation();
                    da.To = 0.0;
                    da.Duration = TimeSpan.FromSeconds(3);
                    Storyboard.SetTarget(da, this);
                    Storyboard.SetTargetProperty(da, new PropertyPath("(UIElement.Opacity)"));
                    sb.Children.Add(da);
                    sb.Completed += Sb_Completed;
                    sb.Begin();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }));
        }

        private void Sb_Completed(object sender, EventArgs e)
        {
            lock (toastLock)
            {
                Owner.Children.Remove(this);
            }
        }

        private void RemovePreToast()
        {
            lock (toastLock)
            {
                List<object> temp = new List<object>();
                // Matches are collected first because removing from Children while enumerating it
                // would invalidate the enumerator; collapsing them hides them at once.
                foreach (var item in Owner.Children)
                {
                    if (item is Toast)
                    {
                        (item as Toast).Visibility = Visibility.Collapsed;
                        temp.Add(item);
                    }
                }
                foreach (var item in temp)
                {
                    Owner.Children.Remove(item as Toast);
                }
            }
        }

        /// <summary>
        /// 显示toast
        /// </summary>
        /// <param name="owner">toast视图所属容器[只有Canvas自动定位才有效,其他容器需要自行计算好坐标位置]</param>
        /// <param name="msg"></param>
        /// <param name="ha">左右位置</param>
        /// <param name="va">上下位置</param>
        public static void Show(Panel owner, string msg, HorizontalAlignment ha = HorizontalAlignment.Center,
            VerticalAlignment va = VerticalAlignment.Center)
        {
            // tbMsg = { Text = msg } sets Text on the existing tbMsg element rather than replacing
            // the element.
            new Toast() { tbMsg = { Text = msg }, Owner = owner, HorizontalAlignment = ha, VerticalAlignment = va }.ShowToast();
        }
        /// <summary>
        /// Returns a toast with only the message set: it has no owner, no alignment and no fade, so
        /// the caller must place it.
        /// </summary>
        public static Toast CreateTempToast(string msg)
        {
            return new Toast() { tbMsg = { Text = msg } };
        }
    }
}
