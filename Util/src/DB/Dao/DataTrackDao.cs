/*
 * Reads and writes TrackBase rows of data_track through CommonDao, building one SQLiteParameter
 * per column, each named after its column. Lookups go through ListBy, which ignores query errors.
 * Updates and deletes return only a bool and drop the message.
 */
using CalroVel.Entity.DataTrack;
using NLog;
using SQLiteSugar;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq.Expressions;

namespace Util.DB.Dao
{
    /// <summary>
    /// Data access for data_track, the usage records; status and type are stored as enum names.
    /// </summary>
    public class DataTrackDao
    {
        private static Logger logger = LogManager.GetLogger(typeof(DataTrackDao).FullName);

        /// <summary>
        /// The field is static, so the client of the last DataTrackDao constructed serves every
        /// instance.
        /// </summary>
        private static SqlSugarClient sqlSugarClient = null;
        internal DataTrackDao(SqlSugarClient sqlSugarClient)
        {
            DataTrackDao.sqlSugarClient = sqlSugarClient;
        }

        public bool Insert(TrackBase track, ref string errMsg)
        {
            // errMsg is overwritten, with "" on success.
            return CommonDao.Insert(sqlSugarClient, track, out errMsg);
        }

        public List<TrackBase> GetTrackDataByID(string trackId)
        {
            return ListBy("track_id", trackId);
        }

        public List<TrackBase> GetTrackDataByStatus(TrackStatus status)
        {
            // Statuses are matched by their enum name, so a row is found only if its status was
            // written as status.ToString().
            return ListBy("track_status", status.ToString());
        }

        /// <summary>
        /// Writes type, status, user and data of the row with that track_id.
        /// </summary>
        public bool UpdateTackData(string trackId, TrackBase track)
        {
            List<SQLiteParameter> paramList = new List<SQLiteParameter>();
            paramList.Add(CommonDao.GetSQLiteParameter("track_type", track.trackType, DbType.String));
            paramList.Add(CommonDao.GetSQLiteParameter("track_status", track.trackStatus, DbType.String));
            paramList.Add(CommonDao.GetSQLiteParameter("user_id", track.UserID, DbType.String));
            paramList.Add(CommonDao.GetSQLiteParameter("track_data", track.trackData, DbType.String));

            List<SQLiteParameter> filterList = new List<SQLiteParameter>();
            // track_id is not a key, so every row with that id gets the new values.
            filterList.Add(CommonDao.GetSQLiteParameter("track_id", trackId, DbType.String));

            string msg;
            return CommonDao.Update<TrackBase>(sqlSugarClient, paramList.ToArray(), filterList.ToArray(), out msg);
        }

        public bool DeleteByStatus(TrackStatus status)
        {
            string strStatus = status.ToString();
            // The name is taken into a local first, so the expression compares the column against
            // a plain string.
            Expression<Func<TrackBase, bool>> filter = b => (strStatus == b.trackStatus);

            string msg;
            return CommonDao.Delete(sqlSugarClient, filter, out msg);
        }

        private List<TrackBase> ListBy(string column, string value)
        {
            List<SQLiteParameter> paramList = new List<SQLiteParameter>();
            paramList.Add(CommonDao.GetSQLiteParameter(column, value, DbType.String));

            List<TrackBase> tracks;
            string msg;
            // The result of List is ignored, so a failed query returns the empty list that List
            // created, the same as when nothing matches.
            CommonDao.List(sqlSugarClient, paramList.ToArray(), "", out tracks, out msg);
            return tracks;
        }
    }
}
