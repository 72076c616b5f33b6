/*
 * Maps a book row: uuid, which user_book.book_id refers to, and the book's name.
 */
using SQLiteSugar;

namespace Util.DB.Entity
{
    /// <summary>
    /// 本地教材
    /// </summary>
    [SugarMapping(TableName = "book")]
    public class Book
    {
        [SugarMapping(ColumnName = "uuid")]
        public string Uuid { get; set; }

        [SugarMapping(ColumnName = "book_name")]
        public string BookName { get; set; }
    }
}
