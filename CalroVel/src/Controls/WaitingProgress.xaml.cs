using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CalroVel.Controls
{
    /// <summary>
    /// Spinner shown over a picture until it loads; it turns from Loaded until Stop.
    /// </summary>
    public partial class WaitingProgress : UserControl
    {
        public WaitingProgress()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            (FindResource("Spin") as Storyboard).Begin(this, true);
        }

        public void Stop()
        {
            (FindResource("Spin") as Storyboard).Stop(this);
        }
    }
}
