/*
 * Small UI and time helpers that share no state. GetTimeStamp measures the UTC time since the Unix
 * epoch and converts it to the caller's type. CreateMessage builds a borderless toast window and
 * closes it from a dispatcher timer, so it must be called on a thread that has a WPF dispatcher,
 * normally the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Util
{
    public static class CommonHelper
    {
        /// <summary>
        /// The current Unix timestamp as T: type 0 gives seconds, any other value milliseconds.
        /// </summary>
        public static T GetTimeStamp<T>(int type)
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The casts truncate, so 12.9 seconds since the epoch gives 12. A type of 1, 2 or -1
            // gives milliseconds.
            long stamp = type == 0 ? (long)ts.TotalSeconds : (long)ts.TotalMilliseconds;
            // Convert.ChangeType turns the long into T, so T=string gives the digits, and T=int
            // throws OverflowException when the stamp exceeds int.MaxValue.
            return (T)Convert.ChangeType(stamp, typeof(T));
        }

        /// <summary>
        /// 显示一条提示，两秒后自动关闭；有 owner 时居中于 owner。type 0 是普通提示。
        /// </summary>
        public static void CreateMessage(string msg, Window owner = null, int type = 0)
        {
            Window tip = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                Content = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(0xCC, 0, 0, 0)),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(20, 10, 20, 10),
                    Child = new TextBlock { Text = msg, Foreground = Brushes.White, FontSize = 14 }
                }
            };
            // With an owner the toast centres on that window, and without one it centres on the
            // screen.
            if (owner != null)
            {
                tip.Owner = owner;
                tip.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                tip.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // The timer ticks on the dispatcher of the calling thread, so Close runs on the thread
            // that owns the window.
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += (s, e) =>
            {
                // Stopping first keeps the timer from firing again on a window that is already
                // closed.
                timer.Stop();
                tip.Close();
            };
            tip.Show();
            timer.Start();
        }
    }
}
