/*
 * Records timed usage entries in the tracking store and moves each through the Waiting, Closed and
 * Uploaded states. TrackStart stores a serialized record as Waiting, and TrackEnd reloads it by
 * ID, stamps its end time and closes it. The two bulk methods close leftover Waiting entries at
 * startup or when a book closes. UploadTackedData packs closed entries per record type and marks
 * them Uploaded only after a successful post. Record types are resolved at runtime through the
 * type map on TrackService, so that map must be filled before any bulk method runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CalroVel.Entity.DataTrack;
using NLog;
using Newtonsoft.Json;
using Util;
using Util.DB;
using Util.Http;

namespace CalroVel.DataTrack.Implement
{
    public class TrackTime
    {
        Logger logger = LogManager.GetLogger(typeof(TrackTime).FullName);
        

        string errMsg;

        /// <summary>
        /// The generic DeserializeObject&lt;T&gt;(string) overload is made concrete with
        /// MakeGenericMethod when an entry's record type is known only from its stored trackType
        /// string.
        /// </summary>
        MethodInfo jsonMethod;

        public TrackTime()
        {
            jsonMethod = typeof(JsonConvert).GetMethods().Where(p => p.Name == "DeserializeObject" && p.IsGenericMethod && p.GetParameters().Length == 1
            && p.GetParameters()[0].ParameterType == typeof(string)).ToArray()[0];
        }

        /// <summary>
        /// 记录开始使用时间点
        /// </summary>
        public void TrackStart<T>(T param, string curTrackID) where T : RecTimeBase
        {
            param.UserId = TrackService.SingleTon.UserID;
            // The start time is taken now, and the whole record is serialized into trackData as a
            // Waiting entry, to be closed later by TrackEnd or a bulk close.
            param.StartTime = CommonHelper.GetTimeStamp<string>(0);

            TrackBase track = new TrackBase()
            {
                trackType = param.trackType.ToString(),
                trackID = curTrackID,
                UserID = TrackService.SingleTon.UserID,
                trackStatus = TrackStatus.Waiting.ToString(),
                trackData = JsonConvert.SerializeObject(param)
            };

            DBEngine.dataTrackDao.Insert(track, ref errMsg);
        }

        /// <summary>
        /// 记录结束使用时间点
        /// </summary>
        public void TrackEnd<T>(string curTrackID) where T : RecTimeBase
        {
            List<TrackBase> track = DBEngine.dataTrackDao.GetTrackDataByID(curTrackID);
            // Exactly one stored entry must match the ID; zero or duplicate matches are only
            // logged, and nothing is changed.
            if (track.Count == 1)
            {
                track[0].trackStatus = TrackStatus.Closed.ToString(); 
                // The record is rebuilt from the stored JSON so the fields set at start, such as
                // StartTime, survive; only EndTime is added before it is serialized again.
                T param =   JsonConvert.DeserializeObject<T>(track[0].trackData);
                param.EndTime = CommonHelper.GetTimeStamp<string>(0);
                track[0].trackData = JsonConvert.SerializeObject(param);

                DBEngine.dataTrackDao.UpdateTackData(curTrackID, track[0]);

                // Closing a book also closes every ResourceOpen entry still Waiting and stamps
                // each with the current time.
                if (typeof(T) == typeof(RecOpenBook))
                {
                    UpdateTrackStatus4CloseBook();
                }
            }
            else
            {
                logger.Error(string.Format("Track {0} Failed:埋点数据有误，ID:{1}", typeof(T), curTrackID));
            }
        }

        public void UpdateTrackStatus4Startup()
        {
            var waitingEntries = DBEngine.dataTrackDao.GetTrackDataByStatus(TrackStatus.Waiting);

            foreach (var entry in waitingEntries)
            {
                // Entries left Waiting by an earlier run get the last heartbeat time from the ini
                // file as their end time, not the current time.
                var obj = jsonMethod.MakeGenericMethod(TrackService.SingleTon.DicTrackType[entry.trackType]).Invoke(null, new object[] { entry.trackData });
                (obj as RecTimeBase).EndTime = TrackService.SingleTon.ReadLastTrackTime();
                entry.trackData = JsonConvert.SerializeObject(obj);
                entry.trackStatus = TrackStatus.Closed.ToString();
                DBEngine.dataTrackDao.UpdateTackData(entry.trackID, entry);
            }
        }

        public void UpdateTrackStatus4CloseBook()
        {
            var waitingEntries = DBEngine.dataTrackDao.GetTrackDataByStatus(TrackStatus.Waiting);

            foreach (var entry in waitingEntries)
            {
                if (entry.trackType == TrackType.ResourceOpen.ToString())
                {
                    var obj = jsonMethod.MakeGenericMethod(TrackService.SingleTon.DicTrackType[entry.trackType]).Invoke(null, new object[] { entry.trackData });
                    (obj as RecTimeBase).EndTime = CommonHelper.GetTimeStamp<string>(0);
                    entry.trackData = JsonConvert.SerializeObject(obj);
                    entry.trackStatus = TrackStatus.Closed.ToString();
                    DBEngine.dataTrackDao.UpdateTackData(entry.trackID, entry);
                }
            }
        }

        /// <summary>
        /// 上传埋点数据
        /// </summary>
        public void UploadTackedData()
        { 
            string respJson = null;
            var traceds = DBEngine.dataTrackDao.GetTrackDataByStatus(TrackStatus.Closed);

            foreach (var kv in TrackService.SingleTon.DicTrackType)
            { 
                // Keeps entries of this type whose ID begins with a yyyyMMdd date at least 24
                // hours old; the parsed date is midnight, so an entry from one day qualifies from
                // midnight of the following day.
                var datas = traceds.FindAll(d => d.trackType.ToString() == kv.Key && DateTime.Now.Subtract(DateTime.ParseExact(d.trackID.Substring(0, 8), "yyyyMMdd",
                    CultureInfo.InvariantCulture)) >= TimeSpan.FromHours(24));

                if (datas.Count > 0)
                {
                    // The record type packs its own batch: PackUploadData is invoked on a fresh
                    // instance and must return an UploadReq, otherwise nothing is sent.
                    object obj = Activator.CreateInstance(kv.Value);

                    object req = kv.Value.GetMethod("PackUploadData").Invoke(obj, new object[] { datas });
                    if (req != null && req is UploadReq)
                    {
                        var uploadReq = req as UploadReq;

                        // If the post fails, the entries stay Closed and are picked up again by
                        // the next upload.
                        if (HttpEngine.BuryDataApi.PostTimeTrackData(uploadReq.strData, uploadReq.Url, ref respJson))
                        {
                            logger.Info(string.Format("Successfully Upload trackData Type:{0},count:{1}", kv.Key, datas.Count));
                            foreach (var track in datas)
                            { 
                                track.trackStatus =  TrackStatus.Uploaded.ToString();
                                DBEngine.dataTrackDao.UpdateTackData(track.trackID, track);
                            }
                             
                        }
                    }
                }
            }
        }
    }
}
