/*
 * Maps rows of the data_track table, where every column, type and status included, is held as a
 * string and the record's own fields sit serialized in trackData. The two enums name the record
 * kinds and the row statuses.
 */
using System;
using PelbeLixContext;
using SQLiteSugar;


namespace CalroVel.Entity.DataTrack
{ 
   public enum TrackType
   {
        BookDownload,
        OnlineTime,
        BookOpen,
        ResourceOpen,
    }
   public enum TrackStatus
   {
       Waiting,
       Closed,
       Uploaded
   }

    /// <summary>
    /// 统计类基类
    /// </summary>
    [SugarMapping(TableName = "data_track")]
   public class TrackBase
    {
        [SugarMapping(ColumnName = "track_type")]
        public String trackType { set; get; }
        [SugarMapping(ColumnName = "track_id")]
        public String trackID { set; get; }
        [SugarMapping(ColumnName = "track_status")]
        public String trackStatus { set; get; }
        [SugarMapping(ColumnName = "user_id")]
        public String UserID { set; get; }

        [SugarMapping(ColumnName = "track_data")]
        public String trackData { set; get; }
        
    }
}
