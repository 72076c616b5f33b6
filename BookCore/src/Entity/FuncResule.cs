namespace BookCore.Entity
{
    /// <summary>
    /// Result of the ink mouse handlers.
    /// </summary>
    public enum FuncResule
    {
        HANDLED,
        HANDLED_NONE,
        UNHANDLED
    }
}
