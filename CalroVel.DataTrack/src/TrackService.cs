/*
 * Exposes tracking through a lazily created shared instance that wraps the TrackTime calls and
 * logs failures rather than throwing them. Initialization registers the record types by name and
 * closes entries left Waiting by an earlier run, using the stored heartbeat. It then starts a
 * five-minute timer that writes the heartbeat time to the ini file. inInitialize must run before
 * the other calls, because the type map, the user ID and the ini path are set there.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CalroVel.DataTrack.Implement;
using CalroVel.Entity.DataTrack;
using NLog;
using Util;
using Util.DB;
using Util.Http;

namespace CalroVel.DataTrack
{
    /// <summary>
    /// 埋点服务
    /// </summary>
    public class TrackService
    {
        private static TrackService instance = null;

        private Logger logger = LogManager.GetLogger(typeof(TrackService).FullName); //日志对象
        private object syncRoot = new Object();

        private string trackConfig; //埋点配置文件地址

        /// <summary>
        /// 实例化服务对象
        /// </summary>
        public static TrackService SingleTon
        {
            get
            {
                if (instance == null)
                {
                    instance = new TrackService();
                }
                return instance;
            }
        }

        public TrackService()
        {
        }

        /// <summary>
        /// This is built when the shared instance is created, and its constructor does the
        /// reflection lookup used for deserialization.
        /// </summary>
        TrackTime imp = new TrackTime();

        /// <summary>
        /// 埋点类型记录
        /// </summary>
        public Dictionary<string, Type> DicTrackType = new Dictionary<string, Type>();

        /// <summary>
        /// 初始化服务
        /// </summary>
        /// <param name="iniFilePath">配置文件路径</param>
        /// <param name="userID">用户ID</param>
        public void inInitialize(string iniFilePath, string userID)
        {
            DicTrackType.Clear();
            DicTrackType.Add(TrackType.OnlineTime.ToString(), typeof(RecOnline));
            DicTrackType.Add(TrackType.BookOpen.ToString(), typeof(RecOpenBook));
            DicTrackType.Add(TrackType.ResourceOpen.ToString(), typeof(RecOpenRes));
            trackConfig = iniFilePath;
            UserID = userID;
            // The startup close runs before the timer exists, so it reads the previous run's
            // heartbeat before the first tick overwrites LastTackTime 100 ms later.
            if (System.IO.File.Exists(trackConfig))
            {
                logger.Info("开始更新埋点数据状态...");
                imp.UpdateTrackStatus4Startup();
            }
            FileHelper.IniWriteValue("Track", "FirstTackTime", CommonHelper.GetTimeStamp<string>(0), trackConfig);
            //100毫秒后触发，每隔5分钟执行一次,保存最后一次读取时间点
            trackTimer = new Timer(TrackTime, null, 100, 5 * 60 * 1000);
        }

        public string UserID;

        public void Dispose()
        {
            trackTimer?.Dispose();
        }

        /// <summary>
        /// 记录使用时间点
        /// </summary>
        /// <param name="state"></param>
        private void TrackTime(object state)
        {
            // Serializes the ini writes made by the timer thread and by callers of TrackDataStart.
            lock (syncRoot)
            {
                FileHelper.IniWriteValue("Track", "LastTackTime", CommonHelper.GetTimeStamp<string>(0), trackConfig);
            }
        }

        public string ReadLastTrackTime()
        {
            return FileHelper.IniReadValue("Track", "LastTackTime", trackConfig);
        }

        private Timer trackTimer;

        /// <summary>
        /// 记录开始使用时间点
        /// </summary>
        public void TrackDataStart<T>(T param, string curTrackID) where T : RecTimeBase
        {
            try
            {
                imp.TrackStart(param, curTrackID);
                // The heartbeat is written at once, so a run that ends before the next tick still
                // leaves a LastTackTime no earlier than this start.
                TrackTime(null);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 记录结束使用时间点
        /// </summary>
        public void TrackDataEnd<T>(string curTrackID) where T : RecTimeBase
        {
            try
            {
                imp.TrackEnd<T>(curTrackID);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 上传埋点数据。先删除已上传的数据，Waiting的数据不上传。
        /// </summary>
        public void UploadTracedData()
        {
            // Runs on a thread-pool task and returns at once; exceptions are logged by the faulted
            // continuation and are not raised to the caller.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // Already uploaded entries are removed first, and only Closed entries are sent, so
                // Waiting ones stay local.
                DBEngine.dataTrackDao.DeleteByStatus(TrackStatus.Uploaded);
                logger.Info("开始上传埋点数据...");
                imp.UploadTackedData();
            }).ContinueWith(t => logger.Error(t.Exception), System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
