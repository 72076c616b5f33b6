using System.Windows.Controls;

namespace BookUI.WPF.Controls
{
    /// <summary>
    /// Button used by the reader's title bar and dialogs; its content is text.
    /// </summary>
    public class ImageButton : Button
    {
    }
}
