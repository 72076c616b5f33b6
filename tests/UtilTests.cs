/*
 * Tests the DBEngine DAOs for user books, user chapters, books and track rows, plus the ini
 * helpers, each test on a fresh SQLite file that Init sets up in a temp folder. Exec writes rows
 * straight into the chapter and book tables, and Books reads a user's books back through the DAO.
 * Because DBEngine holds static DAOs, tests in the "DBEngine" collection run one after another.
 * Most DAO calls report success as a bool and return an error text through an out or ref message.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using CalroVel.Entity.DataTrack;
using Util;
using Util.DB;
using Util.DB.Entity;
using Util.Http.Entity;
using Xunit;

namespace CalroVel.Tests
{
    /// <summary>
    /// Every test class that uses DBEngine (static DAOs) joins this collection, so none runs beside another.
    /// </summary>
    [CollectionDefinition("DBEngine")]
    public class DBEngineCollection { }

    [Collection("DBEngine")]
    public class UtilTests : IDisposable
    {
        /// <summary>
        /// Unique for each test instance; Dispose deletes it together with the database file.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "utiltests-" + Guid.NewGuid().ToString("N"));
        private readonly string dbPath;

        public UtilTests()
        {
            Directory.CreateDirectory(dir);
            dbPath = Path.Combine(dir, "local.db");
            // Must run before any DAO call; it points DBEngine at this file, and the table inserts
            // in Exec rely on the schema it sets up.
            DBEngine.Init(dbPath);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private void Exec(string sql, params object[] values)
        {
            // A separate connection for each call, so its rows are committed before the DAO under
            // test reads them.
            using (var conn = new SQLiteConnection("Data Source=" + dbPath))
            using (var cmd = new SQLiteCommand(sql, conn))
            {
                conn.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    // Values bind by position to @p0, @p1 and so on, so two rows of two columns
                    // use @p0 to @p3.
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                cmd.ExecuteNonQuery();
            }
        }

        private List<UserBook> Books(string userId)
        {
            List<UserBook> list; string msg;
            // The filter is keyed by the column name user_id, not by the property name.
            Assert.True(DBEngine.UserBookDao.List(new Dictionary<string, object> { { "user_id", userId } }, out list, out msg));
            return list;
        }

        [Fact]
        public void UserBookInsertIsIdempotentOnUserAndBook()
        {
            string msg;
            Assert.True(DBEngine.UserBookDao.Insert(new UserBook { UserId = "u1", BookId = "b1", Status = "new", LastUpdateTime = 5 }, out msg));
            // A second insert for the same user and book keeps the first row, so its status stays
            // "new" and LastUpdateTime stays 5; Inserts then adds only b2.
            Assert.True(DBEngine.UserBookDao.Insert(new UserBook { UserId = "u1", BookId = "b1", Status = "download_finished" }, out msg));
            Assert.True(DBEngine.UserBookDao.Inserts(new[] { new UserBook { UserId = "u1", BookId = "b1" }, new UserBook { UserId = "u1", BookId = "b2" } }, out msg));

            var rows = Books("u1").OrderBy(b => b.BookId).ToList();
            Assert.Equal(new[] { "b1", "b2" }, rows.Select(b => b.BookId));
            Assert.Equal("new", rows[0].Status);
            Assert.Equal(5, rows[0].LastUpdateTime);
            Assert.True(DBEngine.UserBookDao.Exist("u1", "b2", out msg));
            Assert.False(DBEngine.UserBookDao.Exist("u2", "b2", out msg));
        }

        [Fact]
        public void UserBookQueriesFilterByStatusAndByTheIdList()
        {
            string msg; List<UserBook> found;
            DBEngine.UserBookDao.Inserts(new[]
            {
                new UserBook { UserId = "u1", BookId = "b1", Status = "download_finished" },
                new UserBook { UserId = "u1", BookId = "b2", Status = "downloading" },
                new UserBook { UserId = "u1", BookId = "b3", Status = "finished" },
                new UserBook { UserId = "u2", BookId = "b4", Status = "finished" },
            }, out msg);

            // Only "download_finished" and "finished" count, so "downloading" b2 is left out, and
            // b4 belongs to u2.
            Assert.True(DBEngine.UserBookDao.ListDownloadBooks("u1", out found, out msg));
            Assert.Equal(new[] { "b1", "b3" }, found.Select(b => b.BookId).OrderBy(s => s));

            Assert.True(DBEngine.UserBookDao.ListByUserIdAndBookIds("u1", new List<string> { "b2", "b3", "b4" }, out found, out msg));
            // b4 is in the ID list but belongs to u2, so the result holds only the listed books
            // that u1 has.
            Assert.Equal(new[] { "b2", "b3" }, found.Select(b => b.BookId).OrderBy(s => s));

            // An empty list runs no query (which would return all of u1's books).
            Assert.True(DBEngine.UserBookDao.ListByUserIdAndBookIds("u1", new List<string>(), out found, out msg));
            Assert.Empty(found);
        }

        [Fact]
        public void UserBookUpdatesAndDeletesTouchOnlyTheirRows()
        {
            string msg;
            DBEngine.UserBookDao.Inserts(new[]
            {
                new UserBook { UserId = "u1", BookId = "b1", Status = "new" },
                new UserBook { UserId = "u1", BookId = "b2", Status = "new" },
                new UserBook { UserId = "u2", BookId = "b1", Status = "new" },
            }, out msg);

            Assert.True(DBEngine.UserBookDao.UpdateStatus("u1", "b1", "finished", out msg));
            // A millisecond-sized value checks that the column keeps a long beyond the int range.
            Assert.True(DBEngine.UserBookDao.UpdateLastUpdateTime("u1", "b2", 1700000000123, out msg));
            var u1 = Books("u1").OrderBy(b => b.BookId).ToList();
            Assert.Equal(new[] { "finished", "new" }, u1.Select(b => b.Status));
            Assert.Equal(1700000000123, u1[1].LastUpdateTime);
            // Updates match on both user and book, so u2's b1 keeps "new".
            Assert.Equal("new", Books("u2").Single().Status);

            Assert.True(DBEngine.UserBookDao.DeleteByUserAndBook("u1", "b1", out msg));
            Assert.Equal(new[] { "b2" }, Books("u1").Select(b => b.BookId));
            // DeleteBook matches on the book alone, so u2's b1 row goes too.
            Assert.True(DBEngine.UserBookDao.DeleteBook("b1", out msg));
            Assert.Empty(Books("u2"));
        }

        [Fact]
        public void UserChapterDeleteByUserAndBookGoesThroughTheChapterTable()
        {
            string msg; List<UserChapter> chapters;
            // Chapter rows tie c1 to b1 and c2 to b2; c3 has no chapter row.
            Exec("insert into chapter (chapter_id, book_id) values (@p0, @p1), (@p2, @p3)", "c1", "b1", "c2", "b2");
            DBEngine.UserChapterDao.Inserts(new[]
            {
                new UserChapter { UserId = "u1", ChapterId = "c1", Status = "selected" },
                new UserChapter { UserId = "u1", ChapterId = "c2", Status = "selected" },
                new UserChapter { UserId = "u1", ChapterId = "c3", Status = "selected" },
                new UserChapter { UserId = "u2", ChapterId = "c1", Status = "selected" },
            }, out msg);

            // Joining through the chapter table finds only c1 for u1 and b1.
            Assert.True(DBEngine.UserChapterDao.ListByUserAndBook("u1", "b1", out chapters, out msg));
            Assert.Equal("c1", chapters.Single().ChapterId);

            // c2 set to "none" drops out of the selected list below, leaving c3 as u1's only
            // selected chapter.
            Assert.True(DBEngine.UserChapterDao.UpdateStatus("u1", "c2", "none", out msg));
            Assert.True(DBEngine.UserChapterDao.DeleteByUserAndBook("u1", "b1", out msg));

            // c3 has no chapter row, so it stays; u2's c1 is another user's.
            Assert.True(DBEngine.UserChapterDao.ListSelectedByUser("u1", out chapters, out msg));
            Assert.Equal("c3", chapters.Single().ChapterId);
            Assert.True(DBEngine.UserChapterDao.ListSelectedByUser("u2", out chapters, out msg));
            Assert.Equal("c1", chapters.Single().ChapterId);
        }

        [Fact]
        public void BookListByUserPagesTheUsersLocalBooks()
        {
            string msg = "";
            Exec("insert into book (uuid, book_name) values (@p0, @p1), (@p2, @p3), (@p4, @p5)", "b1", "语文", "b2", "数学", "b3", "英语");
            DBEngine.UserBookDao.Inserts(new[]
            {
                new UserBook { UserId = "u1", BookId = "b1" },
                new UserBook { UserId = "u1", BookId = "b3" },
                new UserBook { UserId = "u2", BookId = "b2" },
            }, out msg);

            PageResult<Book> page = null;
            // Page 1 of size 10000 returns both of u1's books and not u2's b2; sorting by uuid
            // before the comparison means the page's own order is not checked.
            Assert.True(DBEngine.BookDao.ListByUser("u1", 1, 10000, ref page, ref msg));
            Assert.Equal(new[] { "语文", "英语" }, page.Records.OrderBy(b => b.Uuid, StringComparer.Ordinal).Select(b => b.BookName));
            // Page 2 of size 1 holds the second of u1's two books, which shows that pages count
            // from 1.
            Assert.True(DBEngine.BookDao.ListByUser("u1", 2, 1, ref page, ref msg));
            Assert.Single(page.Records);
        }

        [Fact]
        public void DataTrackRowsAreFoundUpdatedAndDeletedByIdAndStatusName()
        {
            string errMsg = "";
            // The status is stored as the enum name, so GetTrackDataByStatus finds this row by the
            // text "Uploaded".
            Assert.True(DBEngine.dataTrackDao.Insert(new TrackBase { trackID = "2024010501", trackType = "BookOpen", trackStatus = TrackStatus.Uploaded.ToString(), UserID = "u1", trackData = "{}" }, ref errMsg));
            Assert.True(DBEngine.dataTrackDao.Insert(new TrackBase { trackID = "2024010502", trackType = "BookOpen", trackStatus = "Other", UserID = "u1", trackData = "{}" }, ref errMsg));

            TrackBase row = DBEngine.dataTrackDao.GetTrackDataByID("2024010502").Single();
            row.trackStatus = TrackStatus.Uploaded.ToString();
            row.trackData = "{\"a\":1}";
            // Writes both the new status and the new data for the ID, which brings the second row
            // into the Uploaded query.
            DBEngine.dataTrackDao.UpdateTackData(row.trackID, row);

            var uploaded = DBEngine.dataTrackDao.GetTrackDataByStatus(TrackStatus.Uploaded);
            Assert.Equal(2, uploaded.Count);
            Assert.Equal("{\"a\":1}", uploaded.Single(t => t.trackID == "2024010502").trackData);
            DBEngine.dataTrackDao.DeleteByStatus(TrackStatus.Uploaded);
            // DeleteByStatus removes every Uploaded row, including the one inserted as Uploaded.
            Assert.Empty(DBEngine.dataTrackDao.GetTrackDataByID("2024010501"));
        }

        [Fact]
        public void IniValuesAreWrittenAndReadBackPerSection()
        {
            string ini = Path.Combine(dir, "track.ini");
            // A missing file or key reads back as an empty string.
            Assert.Equal("", FileHelper.IniReadValue("Track", "LastTackTime", ini));

            FileHelper.IniWriteValue("Track", "FirstTackTime", "100", ini);
            FileHelper.IniWriteValue("Other", "LastTackTime", "x", ini);
            FileHelper.IniWriteValue("Track", "LastTackTime", "200", ini);
            // Writing the same key again replaces the earlier "200"; the value is read back below
            // as Unix seconds close to now.
            FileHelper.IniWriteValue("Track", "LastTackTime", CommonHelper.GetTimeStamp<string>(0), ini);

            Assert.Equal("100", FileHelper.IniReadValue("Track", "FirstTackTime", ini));
            // The same key name in another section is kept apart.
            Assert.Equal("x", FileHelper.IniReadValue("Other", "LastTackTime", ini));
            long stamp = long.Parse(FileHelper.IniReadValue("Track", "LastTackTime", ini));
            Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - stamp, 0, 5);
        }
    }
}
