namespace Util.Http.Entity.BookShare
{
    /// <summary>
    /// 同步记录: one resource file of a user's book
    /// </summary>
    public class BookAsyncItem
    {
        public BookAsyncItem(string bookId, long? modified, string chapterId, string resId, int? status, string ext, int? type, string userId, string path)
        {
            BookId = bookId;
            Modified = modified;
            ChapterId = chapterId;
            ResId = resId;
            Status = status;
            Ext = ext;
            Type = type;
            UserId = userId;
            Path = path;
        }

        public string BookId { get; set; }

        public long? Modified { get; set; }

        public string ChapterId { get; set; }

        public string ResId { get; set; }

        /// <summary>
        /// 1: 已删除
        /// </summary>
        public int? Status { get; set; }

        /// <summary>
        /// 扩展名
        /// </summary>
        public string Ext { get; set; }

        /// <summary>
        /// 0 资源, 1 json, 2 fdf
        /// </summary>
        public int? Type { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// 对象存储中的路径
        /// </summary>
        public string Path { get; set; }
    }
}
