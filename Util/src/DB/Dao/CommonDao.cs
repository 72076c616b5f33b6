/*
 * Builds SQL for the DAOs from SQLiteParameter arrays. Each parameter names both a column and its
 * placeholder, and Where joins the filters with 'and'. List, Exist and Update run that text
 * through the SqlSugarClient the caller passes in. Every public operation except the parameter
 * builders catches exceptions, logs them and returns false with the message in msg, so callers
 * check the bool instead of catching.
 */
using NLog;
using SQLiteSugar;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;

namespace Util.DB.Dao
{
    /// <summary>
    /// Table operations shared by the DAOs. A parameter's name, without the '@', is its column; the
    /// table is the entity's SugarMapping TableName.
    /// </summary>
    public static class CommonDao
    {
        private static Logger logger = LogManager.GetLogger(typeof(CommonDao).FullName);

        public static SQLiteParameter GetSQLiteParameter(string name, object value, DbType dbType)
        {
            // A null value becomes DBNull so that the column is written as NULL. The '@' added
            // here is the prefix that Column strips off again.
            return new SQLiteParameter("@" + name, dbType) { Value = value ?? DBNull.Value };
        }

        public static bool Insert<T>(SqlSugarClient sqlSugarClient, T entity, out string msg) where T : class
        {
            msg = "";
            try
            {
                sqlSugarClient.Insert(entity);
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                logger.Error(ex, "Insert " + typeof(T).Name);
                return false;
            }
        }

        /// <summary>
        /// True when a row matches every filter.
        /// </summary>
        public static bool Exist<T>(SqlSugarClient sqlSugarClient, SQLiteParameter[] filters, out string msg) where T : class, new()
        {
            List<T> list;
            // A failed query also yields false, so only msg tells an error apart from no match.
            return List(sqlSugarClient, filters, "", out list, out msg) && list.Count > 0;
        }

        /// <summary>
        /// The rows matching every filter; strAppend is added after the where clause (e.g. an order by).
        /// </summary>
        public static bool List<T>(SqlSugarClient sqlSugarClient, SQLiteParameter[] filters, string strAppend, out List<T> list, out string msg) where T : class, new()
        {
            msg = "";
            // The list exists before the query runs, so a failed query leaves an empty list rather
            // than null.
            list = new List<T>();
            // strAppend is pasted into the SQL as it is. With filters @user_id and @status on
            // UserBook, the text reads "select * from [user_book] where [user_id]=@user_id and
            // [status]=@status ".
            string strSql = "select * from [" + SqlSugarClient.TableName(typeof(T)) + "]" + Where(filters) + " " + strAppend;
            try
            {
                list = sqlSugarClient.SqlQuery<T>(strSql, filters);
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                logger.Error(ex, strSql);
                return false;
            }
        }

        public static bool Delete<T>(SqlSugarClient sqlSugarClient, Expression<Func<T, bool>> filter, out string msg) where T : class
        {
            msg = "";
            try
            {
                return sqlSugarClient.Delete(filter);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                logger.Error(ex, "Delete " + typeof(T).Name);
                return false;
            }
        }

        /// <summary>
        /// Sets the columns of paramList on the rows matching every filter.
        /// </summary>
        public static bool Update<T>(SqlSugarClient sqlSugarClient, SQLiteParameter[] paramList, SQLiteParameter[] filters, out string msg) where T : class
        {
            msg = "";
            // With paramList @status and filter @book_id on UserBook, the text is "update
            // [user_book] set [status]=@status where [book_id]=@book_id". An empty filters array
            // leaves out the where clause, so every row is updated.
            string strSql = "update [" + SqlSugarClient.TableName(typeof(T)) + "] set "
                + string.Join(", ", paramList.Select(p => "[" + Column(p) + "]=" + p.ParameterName)) + Where(filters);
            try
            {
                // The set and filter parameters go into one array because both kinds of
                // placeholder appear in the same statement. A null filters array makes Concat
                // throw, and that exception ends as a false return.
                sqlSugarClient.ExecuteCommand(strSql, paramList.Concat(filters).ToArray());
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                logger.Error(ex, strSql);
                return false;
            }
        }

        /// <summary>
        /// Builds "[column] in (@column0, @column1, …)" and its parameters.
        /// </summary>
        public static bool GetInStmtAndParams<T>(string column, List<T> values, DbType dbType, out string strCondition, out List<SQLiteParameter> paramList)
        {
            strCondition = "";
            paramList = new List<SQLiteParameter>();
            // Null or no values gives an empty condition and no parameters, and the method still
            // returns true.
            if (values == null || values.Count == 0)
            {
                return true;
            }
            for (int i = 0; i < values.Count; i++)
            {
                // Numbering the names keeps the placeholders distinct: column book_id with values
                // a and b gives @book_id0 and @book_id1.
                paramList.Add(GetSQLiteParameter(column + i, values[i], dbType));
            }
            strCondition = "[" + column + "] in (" + string.Join(",", paramList.Select(p => p.ParameterName)) + ")";
            return true;
        }

        private static string Where(SQLiteParameter[] filters)
        {
            if (filters == null || filters.Length == 0)
            {
                return "";
            }
            // Each filter is an equality test. A NULL value compared with = matches no row, so a
            // null filter value finds nothing.
            return " where " + string.Join(" and ", filters.Select(p => "[" + Column(p) + "]=" + p.ParameterName));
        }

        private static string Column(SQLiteParameter p)
        {
            return p.ParameterName.TrimStart('@');
        }
    }
}
