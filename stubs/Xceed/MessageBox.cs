// Stand-in for Xceed.Wpf.Toolkit.MessageBox from the Extended WPF Toolkit (not served by NuGet):
// the one overload the shell calls, handed on to WPF's own MessageBox.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(Window owner, string messageText)
        {
            return System.Windows.MessageBox.Show(owner, messageText);
        }
    }
}
