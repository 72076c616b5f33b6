/*
 * Maps a user_chapter row that links a user to a chapter by id, with a status text.
 */
using SQLiteSugar;

namespace Util.DB.Entity
{
    /// <summary>
    /// 用户与章节的关系
    /// </summary>
    [SugarMapping(TableName = "user_chapter")]
    public class UserChapter
    {
        [SugarMapping(ColumnName = "user_id")]
        public string UserId { get; set; }

        [SugarMapping(ColumnName = "chapter_id")]
        public string ChapterId { get; set; }

        [SugarMapping(ColumnName = "status")]
        public string Status { get; set; }
    }
}
