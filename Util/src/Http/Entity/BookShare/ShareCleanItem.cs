/*
 * One entry of the list-clean answer, read from its data array.
 */
namespace Util.Http.Entity.BookShare
{
    /// <summary>
    /// 可清理的已分享书本
    /// </summary>
    public class ShareCleanItem
    {
        public string BookId { get; set; }

        public string BookName { get; set; }
    }
}
