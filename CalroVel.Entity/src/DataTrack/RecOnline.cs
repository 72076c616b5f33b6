/*
 * Holds one user session with its login and logout times, and turns stored session rows into one
 * upload request. The JsonProperty names fix the keys used both when reading stored rows and when
 * writing the upload body.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PelbeLixContext;

namespace CalroVel.Entity.DataTrack
{
    /// <summary>
    /// 统计记录类，日志登陆退出记录
    /// </summary>
    public class RecOnline: RecTimeBase
    {
        [JsonProperty("userId")]
        override public String UserId { set; get; }

        [JsonProperty("loginTime")]
        override public String StartTime { set; get; }

        [JsonProperty("logoutTime")]
        override public String EndTime { set; get; }

       [JsonIgnore]
        public override TrackType trackType { get { return TrackType.OnlineTime; } }

       public override UploadReq PackUploadData(List<TrackBase> dataList)
       {
           List<RecOnline> listRec = new List<RecOnline>();
           // A null element in dataList throws here, since d.trackData is read without a check.
           dataList.ForEach(d => { listRec.Add(JsonConvert.DeserializeObject<RecOnline>(d.trackData)); });
           return new UploadReq() { Url = BusinessUrl.TrackOnlineTimeUrl, strData = JsonConvert.SerializeObject(listRec) };
       } 
    }
}
