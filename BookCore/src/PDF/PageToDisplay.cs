namespace BookCore.PDF
{
    /// <summary>
    /// One page of the current layout and the device position of its top-left corner in the
    /// client area.
    /// </summary>
    public class PageToDisplay
    {
        public int page_index;
        public int scroll_bar_x;
        public int scroll_bar_y;
    }
}
