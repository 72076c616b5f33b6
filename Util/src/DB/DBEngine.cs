/*
 * Opens one SQLite client, makes sure the five tables exist and hands that client to every DAO, so
 * Init must run before any DAO property is read; until then the properties are null. The DAO
 * constructors store the client in static fields, so calling Init again moves every existing
 * instance of those DAO types to the new database.
 */
using SQLiteSugar;
using Util.DB.Dao;

namespace Util.DB
{
    /// <summary>
    /// The local database: Init opens the file, creates the missing tables and builds the DAOs.
    /// </summary>
    public static class DBEngine
    {
        public static DataTrackDao dataTrackDao { get; private set; }
        public static UserBookDao UserBookDao { get; private set; }
        public static UserChapterDao UserChapterDao { get; private set; }
        public static BookDao BookDao { get; private set; }

        public static void Init(string dbPath)
        {
            SqlSugarClient client = new SqlSugarClient("Data Source=" + dbPath);
            // Because of 'if not exists', Init can run against an existing file without touching
            // its data. None of the tables declares a key or a unique constraint.
            client.ExecuteCommand(@"
                create table if not exists [data_track] (track_type text, track_id text, track_status text, user_id text, track_data text);
                create table if not exists [user_book] (user_id text, book_id text, status text, last_update_time integer);
                create table if not exists [user_chapter] (user_id text, chapter_id text, status text);
                create table if not exists [chapter] (chapter_id text, book_id text);
                create table if not exists [book] (uuid text, book_name text);
            ");

            dataTrackDao = new DataTrackDao(client);
            UserBookDao = new UserBookDao(client);
            UserChapterDao = new UserChapterDao(client);
            BookDao = new BookDao(client);
        }
    }
}
