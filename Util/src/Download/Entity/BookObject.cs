namespace Util.Download.Entity
{
    /// <summary>
    /// One object of a book to transfer; UserData is the caller's own item.
    /// </summary>
    public class BookObject
    {
        public object UserData { get; set; }
        public ObsInfo ObsInfo { get; set; }
    }
}
