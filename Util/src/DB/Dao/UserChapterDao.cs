/*
 * Reads and writes user_chapter rows, which link a user to a chapter along with a status.
 * Operations on a whole book join through the chapter table, using the chapter's book_id. As in
 * the book DAO, the SqlSugarClient is a static field that the last constructed instance overwrites
 * for all of them. Every method reports success as a bool and sets msg through an out parameter.
 */
using NLog;
using SQLiteSugar;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;
using Util.DB.Entity;

namespace Util.DB.Dao
{
    public class UserChapterDao
    {
        private static Logger logger = LogManager.GetLogger(typeof(UserChapterDao).FullName);

        private static SqlSugarClient sqlSugarClient = null;
        internal UserChapterDao(SqlSugarClient sqlSugarClient)
        {
            // This replaces the client shared by every UserChapterDao instance.
            UserChapterDao.sqlSugarClient = sqlSugarClient;
        }

        public bool Insert(Entity.UserChapter userChapter, out string msg)
        {
            // An existing user/chapter pair is treated as success, and nothing is inserted.
            if (Exist(userChapter.UserId, userChapter.ChapterId, out msg))
            {
                return true;
            }

            return CommonDao.Insert(sqlSugarClient, userChapter, out msg);
        }

        public bool Inserts(Entity.UserChapter[] userChapters, out string msg)
        {
            msg = "";
            if (userChapters == null || userChapters.Length == 0)
            {
                logger.Warn("param chapters is empty");
                return true;
            }

            foreach (Entity.UserChapter userChapter in userChapters)
            {
                // Insert repeats this check, so each new chapter costs two existence queries. The
                // loop returns false at the first failure, and earlier inserts are kept.
                if (!Exist(userChapter.UserId, userChapter.ChapterId, out msg))
                {
                    if (!Insert(userChapter, out msg))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public bool UpdateStatus(string userId, string chapterId, string status, out string msg)
        {
            List<SQLiteParameter> filterList = new List<SQLiteParameter>();
            filterList.Add(CommonDao.GetSQLiteParameter("user_id", userId, DbType.String));
            filterList.Add(CommonDao.GetSQLiteParameter("chapter_id", chapterId, DbType.String));

            List<SQLiteParameter> paramList = new List<SQLiteParameter>();
            paramList.Add(CommonDao.GetSQLiteParameter("status", status, DbType.String));

            // status is the value to set, and user_id with chapter_id selects the row.
            return CommonDao.Update<UserChapter>(sqlSugarClient, paramList.ToArray(), filterList.ToArray(), out msg);
        }

        public bool Exist(string userId, string chapterId, out string msg)
        {
            msg = "";

            List<SQLiteParameter> paramList = new List<SQLiteParameter>();
            paramList.Add(CommonDao.GetSQLiteParameter("user_id", userId, DbType.String));
            paramList.Add(CommonDao.GetSQLiteParameter("chapter_id", chapterId, DbType.String));

            return CommonDao.Exist<UserChapter>(sqlSugarClient, paramList.ToArray(), out msg);
        }

        public bool Delete(Entity.UserChapter userChapter, out string msg)
        {
            // Only the entity's ChapterId and UserId are used for matching; its other fields are
            // ignored.
            Expression<Func<UserChapter, bool>> filter = b => ((userChapter.ChapterId == b.ChapterId) && (userChapter.UserId == b.UserId));

            return CommonDao.Delete(sqlSugarClient, filter, out msg);
        }

        public bool DeleteByUserAndBook(string userId, string bookId, out string msg)
        {
            msg = "";

            // The EXISTS subquery deletes only this user's rows whose chapter_id belongs to a
            // chapter of the given book. A user_chapter row with no matching chapter row is kept.
            string strSql = @"
                delete 
                from
                    [user_chapter]
                where
                    [user_chapter].user_id = @user_id
                    and exists(select * from [chapter] where [chapter].book_id = @book_id
                    and [user_chapter].chapter_id = [chapter].chapter_id)
            ";

            List<SQLiteParameter> paramList = new List<SQLiteParameter>();
            paramList.Add(CommonDao.GetSQLiteParameter("user_id", userId, DbType.String));
            paramList.Add(CommonDao.GetSQLiteParameter("book_id", bookId, DbType.String));

            try
            {
                sqlSugarClient.ExecuteCommand(strSql, paramList.ToArray());

                return true;
            }
            catch (Exception ex)
            {
                // A SQL error is logged together with the statement and reported as false with the
                // exception message.
                msg = ex.Message;
                logger.Error("sql_DeleteByUserAndBook:{0} sqlSugarClient.ExecuteCommand error:{1}", strSql, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The user's chapters with status "selected", of every book.
        /// </summary>
        public bool ListSelectedByUser(string userId, out List<Entity.UserChapter> chapters, out string msg)
        {
            // The user_id and status parameters go to List as its filter, in the same way Exist
            // passes its parameters to CommonDao.
            List<SQLiteParameter> paramList = new List<SQLiteParameter>();
            paramList.Add(CommonDao.GetSQLiteParameter("user_id", userId, DbType.String));
            paramList.Add(CommonDao.GetSQLiteParameter("status", "selected", DbType.String));

            return List(paramList, out chapters, out msg);
        }

        public bool List(List<SQLiteParameter> paramList, out List<Entity.UserChapter> userChapters, out string msg)
        {
            // These initial values satisfy the out rules, but CommonDao.List assigns both out
            // parameters again.
            userChapters = new List<Entity.UserChapter>();
            msg = "";
            return CommonDao.List(sqlSugarClient, paramList.ToArray(), "", out userChapters, out msg);
        }

        public bool ListByUserAndBook(string userId, string bookId, out List<Entity.UserChapter> userChapters, out string msg)
        {
            userChapters = new List<Entity.UserChapter>();
            msg = "";
            // DISTINCT stops repeated rows from the join. For example, if two chapter rows share a
            // chapter_id and a book_id, the join would return the same user_chapter row twice, and
            // DISTINCT collapses it to one.
            string strSql = @"
                select
                    distinct [user_chapter].*
                from
                    [user_chapter], [chapter]
                where
                    [user_chapter].user_id = @user_id
                    and [chapter].book_id = @book_id
                    and [user_chapter].chapter_id = [chapter].chapter_id
            ";

            List<SQLiteParameter> paramList = new List<SQLiteParameter>();
            paramList.Add(CommonDao.GetSQLiteParameter("user_id", userId, DbType.String));
            paramList.Add(CommonDao.GetSQLiteParameter("book_id", bookId, DbType.String));

            try
            {
                // Both the user and the book narrow the join, so the query returns only chapters
                // of that book that this user has a row for.
                userChapters = sqlSugarClient.SqlQuery<Entity.UserChapter>(strSql, paramList.ToArray());
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                logger.Error("sql_ListByUserAndBook:{0} sqlSugarClient.SqlQuery<UserChapter> error:{1}", strSql, ex.Message);
                return false;
            }
        }
    }
}
