/*
 * Reads and writes user_book rows, which link a user to a book along with a status and a last
 * update time. Every instance stores its SqlSugarClient in one static field, so the most recently
 * constructed instance sets the client that all of them use. Most methods build SQLite parameters
 * and hand them to CommonDao helpers, while ListDownloadBooks and ListByUserIdAndBookIds run SQL
 * text directly. Each method returns true or false for success and sets msg through an out
 * parameter.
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
    public class UserBookDao
    {
        private static Logger logger = LogManager.GetLogger(typeof(UserBookDao).FullName);

        private static SqlSugarClient sqlSugarClient = null;
        /// <summary>
        /// This assignment replaces the shared static client for every UserBookDao. An instance
        /// must be constructed before any method runs, or those methods work with a null client.
        /// </summary>
        internal UserBookDao(SqlSugarClient sqlSugarClient)
        {
            UserBookDao.sqlSugarClient = sqlSugarClient;
        }

        #region Insert
        public bool Insert(Entity.UserBook userBook, out string msg)
        {
            // When the user/book pair already exists, the call returns true without inserting
            // anything, so repeated inserts are idempotent.
            if (Exist(userBook.UserId, userBook.BookId, out msg))
            {
                return true;
            }

            return CommonDao.Insert(sqlSugarClient, userBook, out msg);
        }

        public bool Inserts(Entity.UserBook[] userBooks, out string msg)
        {
            msg = "";
            // A null or empty array counts as success, and msg is left as "".
            if (userBooks == null || userBooks.Length == 0)
            {
                logger.Warn("param chapters is empty");
                return true;
            }

            foreach (Entity.UserBook userBook in userBooks)
            {
                // Insert runs this existence check again, so each new row costs two queries. The
                // loop stops at the first failed insert, and rows inserted before it remain.
                if (!Exist(userBook.UserId, userBook.BookId, out msg))
                {
                    if (!Insert(userBook, out msg))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        #endregion

        #region Exist
        public bool Exist(string userId, string bookId, out string msg)
        {
            msg = "";

            List<SQLiteParameter> paramList = new List<SQLiteParameter>();
            // Both parameters form the filter that CommonDao.Exist checks against user_book.
            paramList.Add(CommonDao.GetSQLiteParameter("user_id", userId, DbType.String));
            paramList.Add(CommonDao.GetSQLiteParameter("book_id", bookId, DbType.String));

            return CommonDao.Exist<UserBook>(sqlSugarClient, paramList.ToArray(), out msg);
        }
        #endregion

        #region List
        public bool List(Dictionary<string, object> dicArgs, out List<Entity.UserBook> userBooks, out string msg)
        {
            List<SQLiteParameter> paramList = new List<SQLiteParameter>();
            if (dicArgs != null)
            {
                foreach (var arg in dicArgs)
                {
                    // Every dictionary value is sent as DbType.String, whatever its runtime type.
                    // A null dictionary gives an empty parameter array.
                    paramList.Add(CommonDao.GetSQLiteParameter(arg.Key, arg.Value, DbType.String));
                }
            }

            return CommonDao.List<Entity.UserBook>(sqlSugarClient, paramList.ToArray(), "", out userBooks, out msg);
        }

        public bool ListDownloadBooks(string userId, out List<Entity.UserBook> userBooks, out string msg)
        {
            msg = string.Empty;
            var paramList = new List<SQLiteParameter>();

            paramList.Add(CommonDao.GetSQLiteParameter("user_id", userId, DbType.String));

            // LIKE with wildcards on both sides matches any status that contains the substring
            // finished, not only the exact word.
            string strSql = @"select * from [user_book] where [user_id]=@user_id and [status] like '%finished%'";

            // This call is not wrapped in try/catch, so a query error propagates to the caller
            // instead of being reported through msg.
            userBooks = sqlSugarClient.SqlQuery<Entity.UserBook>(strSql, paramList.ToArray());

            return true;
        }

        public bool ListByUserIdAndBookIds(string userId, List<string> bookIds, out List<Entity.UserBook> userBooks, out string msg)
        {
            msg = "";
            userBooks = new List<Entity.UserBook>();
            // With no book ids, the method returns true and an empty list without running a query.
            if (bookIds == null || bookIds.Count == 0)
            {
                return true;
            }

            List<SQLiteParameter> paramList = null;
            string strCondition = "";
            // The helper builds the IN condition on book_id and its parameters. The user_id
            // parameter is added to that same list afterwards, so the query runs with all of them.
            if (!CommonDao.GetInStmtAndParams<string>("book_id", bookIds, DbType.String, out strCondition, out paramList))
            {
                msg = "CommonDao.GetInStmtAndParams return false";
                return false;
            }

            string strSql = @"
                select
                    *
                from
                    [user_book]
                where
                    [user_id] = @user_id
            ";

            paramList.Add(CommonDao.GetSQLiteParameter("user_id", userId, DbType.String));
            // If the helper returns an empty condition, the query filters by user_id alone.
            if (!string.IsNullOrEmpty(strCondition))
            {
                strSql += " and " + strCondition;
            }

            try
            {
                userBooks = sqlSugarClient.SqlQuery<Entity.UserBook>(strSql, paramList.ToArray());

                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                logger.Error("sql_ListByUserIdAndBookIds:{0} sqlSugarClient.SqlQuery<UserBook> error:{1}", strSql, ex.Message);
                return false;
            }
        }
        #endregion

        #region Delete
        public bool DeleteByUserId(string userId, out string msg)
        {
            // The lambda captures userId, and CommonDao.Delete receives it as an expression tree.
            Expression<Func<UserBook, bool>> filter = b => (userId == b.UserId);

            return CommonDao.Delete(sqlSugarClient, filter, out msg);
        }

        public bool DeleteByUserAndBook(string userId, string bookId, out string msg)
        {
            Expression<Func<UserBook, bool>> filter = b => (userId == b.UserId && bookId == b.BookId);

            return CommonDao.Delete(sqlSugarClient, filter, out msg);
        }

        public bool DeleteBook(string bookId, out string msg)
        {
            Expression<Func<UserBook, bool>> filter = b => (bookId == b.BookId);

            return CommonDao.Delete(sqlSugarClient, filter, out msg);
        }
        #endregion

        #region Update
        public bool UpdateStatus(string userId, string bookId, string status, out string msg)
        {
            List<SQLiteParameter> filterList = new List<SQLiteParameter>();
            filterList.Add(CommonDao.GetSQLiteParameter("user_id", userId, DbType.String));
            filterList.Add(CommonDao.GetSQLiteParameter("book_id", bookId, DbType.String));

            List<SQLiteParameter> paramList = new List<SQLiteParameter>();
            paramList.Add(CommonDao.GetSQLiteParameter("status", status, DbType.String));

            // CommonDao.Update takes the values to set first and the row filter second. Here
            // status is set on the row matching both user_id and book_id.
            return CommonDao.Update<UserBook>(sqlSugarClient, paramList.ToArray(), filterList.ToArray(), out msg);
        }

        public bool UpdateLastUpdateTime(string userId, string bookId, long lastUpdateTime, out string msg)
        {
            List<SQLiteParameter> paramList = new List<SQLiteParameter>();
            // The timestamp is bound as Int64, while the filter parameters are strings.
            paramList.Add(CommonDao.GetSQLiteParameter("last_update_time", lastUpdateTime, DbType.Int64));

            List<SQLiteParameter> filterList = new List<SQLiteParameter>();

            filterList.Add(CommonDao.GetSQLiteParameter("user_id", userId, DbType.String));

            filterList.Add(CommonDao.GetSQLiteParameter("book_id", bookId, DbType.String));

            return CommonDao.Update<UserBook>(sqlSugarClient, paramList.ToArray(), filterList.ToArray(), out msg);
        }
        #endregion
    }
}
