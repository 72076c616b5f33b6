namespace BookCore.Entity
{
    /// <summary>
    /// DoublePage shows page 0 alone as the cover, then spreads of two pages.
    /// </summary>
    public enum PageMode
    {
        SinglePage,
        DoublePage
    }
}
