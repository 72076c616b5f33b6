using BookCore.Entity;

namespace BookCore.Interface
{
    /// <summary>
    /// Opens the resource of a clicked annotation; one is registered per annotation type.
    /// </summary>
    public delegate void OpenResDelegate(AnnotArg arg);
}
