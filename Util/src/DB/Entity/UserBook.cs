/*
 * Maps a user_book row that links a user to a book by id, with a status text and an integer
 * last_update_time.
 */
using SQLiteSugar;

namespace Util.DB.Entity
{
    /// <summary>
    /// 用户与教材的关系
    /// </summary>
    [SugarMapping(TableName = "user_book")]
    public class UserBook
    {
        [SugarMapping(ColumnName = "user_id")]
        public string UserId { get; set; }

        [SugarMapping(ColumnName = "book_id")]
        public string BookId { get; set; }

        [SugarMapping(ColumnName = "status")]
        public string Status { get; set; }

        [SugarMapping(ColumnName = "last_update_time")]
        public long LastUpdateTime { get; set; }
    }
}
