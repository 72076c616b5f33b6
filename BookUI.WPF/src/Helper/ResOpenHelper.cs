using BookCore.Entity;
using CalroVel.DataTrack;
using CalroVel.Entity.DataTrack;
using NLog;
using System;

namespace BookUI.WPF.Helper
{
    /// <summary>
    /// Opens the resource behind a clicked annotation icon and starts its usage record.
    /// </summary>
    public class ResOpenHelper
    {
        private static Logger logger = LogManager.GetLogger(typeof(ResOpenHelper).FullName);

        /// <summary>
        /// 内嵌资源已隐藏
        /// </summary>
        public bool iSHideResources;
        /// <summary>
        /// 用户添加的资源已隐藏
        /// </summary>
        public bool iSHideMResources;
        /// <summary>
        /// 标注已隐藏
        /// </summary>
        public bool iSHideMark;

        /// <summary>
        /// How the book was opened; written into each RecOpenRes.
        /// </summary>
        public string OpenWay { get; set; }

        /// <summary>
        /// Plays the audio of hot areas.
        /// </summary>
        public HotAreaPlayer HotArePlayer = new HotAreaPlayer();

        /// <summary>
        /// Hidden icons are not opened.
        /// </summary>
        public bool IsHidden(AnnotInfo ai)
        {
            if (ai.Platform == "product")
            {
                return iSHideResources;
            }
            if (ai.Type == "Mark")
            {
                return iSHideMark;
            }
            return iSHideMResources;
        }

        /// <summary>
        /// Opens the file of the resource: hot areas play in HotArePlayer, everything else opens
        /// with its default application. Returns false when the file can't be opened.
        /// </summary>
        public bool Open(AnnotInfo ai, string bookFolder, string user)
        {
            string file = BookCore.Util.Util.GetBookResFilePath(bookFolder, ai.Platform, user, ai.Name);
            if (string.IsNullOrEmpty(file) || !System.IO.File.Exists(file))
            {
                logger.Warn("the resource file of " + ai.Id + " does not exist: " + file);
                return false;
            }
            // The upload takes records whose id begins with a yyyyMMdd date; the Guid keeps it unique.
            string trackId = DateTime.Now.ToString("yyyyMMddHHmmssff") + Guid.NewGuid().ToString("N");
            if (ai.Type == "HotArea")
            {
                HotArePlayer.Play(file, trackId);
            }
            else if (BookCore.Util.Util.OpenByDefaultApp(file) != 0)
            {
                return false;
            }
            TrackService.SingleTon.TrackDataStart(new RecOpenRes() { BookId = ai.BookId, ResourceId = ai.Id, ResOpenWay = OpenWay }, trackId);
            return true;
        }
    }
}
