namespace BookCore.Util
{
    /// <summary>
    /// Ink drawn as GDI lines while a stroke is made, or kept as annotations.
    /// </summary>
    enum DrawMode
    {
        None,
        GDI,
        Annot
    }
}
