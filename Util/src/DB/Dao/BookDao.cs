/*
 * Reads a user's books by joining book with user_book on book_id = uuid and pages the rows with
 * limit and offset. Its parameters come from CommonDao.GetSQLiteParameter, and its client is the
 * one DBEngine.Init passes in.
 */
using NLog;
using SQLiteSugar;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Util.DB.Entity;
using Util.Http.Entity;

namespace Util.DB.Dao
{
    /// <summary>
    /// Data access for the local books (book table), reached from a user through user_book.
    /// </summary>
    public class BookDao
    {
        private static Logger logger = LogManager.GetLogger(typeof(BookDao).FullName);

        /// <summary>
        /// The field is static, so every BookDao uses the client of the last instance constructed.
        /// </summary>
        private static SqlSugarClient sqlSugarClient = null;
        internal BookDao(SqlSugarClient sqlSugarClient)
        {
            BookDao.sqlSugarClient = sqlSugarClient;
        }

        /// <summary>
        /// One page (pageIndex from 1) of the user's local books.
        /// </summary>
        public bool ListByUser(string userUuid, int pageIndex, int pageSize, ref PageResult<Book> result, ref string errMsg)
        {
            // Because user_book has no unique constraint, distinct keeps a book once even when the
            // same user is linked to it more than once.
            string strSql = @"
                select
                    distinct [book].*
                from
                    [book], [user_book]
                where
                    [user_book].user_id = @user_id
                    and [user_book].book_id = [book].uuid
                limit @page_size offset @page_offset
            ";

            List<SQLiteParameter> paramList = new List<SQLiteParameter>();
            paramList.Add(CommonDao.GetSQLiteParameter("user_id", userUuid, DbType.String));
            paramList.Add(CommonDao.GetSQLiteParameter("page_size", pageSize, DbType.Int32));
            // pageIndex counts from 1, so page 3 with pageSize 20 skips 40 rows.
            paramList.Add(CommonDao.GetSQLiteParameter("page_offset", (pageIndex - 1) * pageSize, DbType.Int32));

            try
            {
                // result is replaced before the query runs, so on failure the caller gets a
                // PageResult whose Records is null instead of its old value.
                result = new PageResult<Book>();
                result.Records = sqlSugarClient.SqlQuery<Book>(strSql, paramList.ToArray());
                return true;
            }
            catch (Exception ex)
            {
                // Failure is reported through the return value and errMsg, and the SQL text is
                // logged with the exception.
                errMsg = ex.Message;
                logger.Error(ex, strSql);
                return false;
            }
        }
    }
}
