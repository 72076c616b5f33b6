using System;
using System.Net;
using OBS.Model;

namespace Util.Download
{
    /// <summary>
    /// 上传下载工作模式
    /// </summary>
    public enum WorkMode
    {
        Download,
        Upload
    }

    /// <summary>
    /// Download or Upload Complete State
    /// </summary>
    public enum DownloadUploadCompleteState
    {
        /// <summary>
        /// The chapter download\upload completed
        /// </summary>
        ChapterCompleted,

        /// <summary>
        /// The book download\upload completed
        /// </summary>
        BookCompleted,

        /// <summary>
        /// The chapters which need to download\upload are empty
        /// </summary>
        ChaptersEmpty,

        /// <summary>
        /// The download\upload is cancelled
        /// </summary>
        Cancelled,

        /// <summary>
        /// The download\upload task is stoped
        /// </summary>
        Stoped,

        /// <summary>
        /// The download\upload task failed with an exception
        /// </summary>
        Exception
    }

    /// <summary>
    /// Raised as a transfer advances; the arguments carry the new progress.
    /// </summary>
    public delegate void DownloadUploadProgressChangedDelegate(object sender, DownloadUploadProgressChangedEventArgs args);

    public delegate void DownloadUploadCompletedDelegate(object sender, DownloadUploadCompletedEventArgs args);

    /// <summary>
    /// One OBS object transfer. Progress must be set before Start so that no early updates are
    /// missed.
    /// </summary>
    public interface IObsDownloadUpload
    {
        System.EventHandler<TransferStatus> Progress { get; set; }

        /// <summary>
        /// Returns the HTTP status of the finished request.
        /// </summary>
        HttpStatusCode Start();
    }
}
