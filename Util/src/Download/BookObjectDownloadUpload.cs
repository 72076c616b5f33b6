/*
 * Runs the transfer of a list of book objects as one Task. Start creates an OBS client from the
 * account keys and the configured endpoint. It then moves the objects strictly in list order, with
 * ObsObjectUpload or ObsObjectDownload chosen by the WorkMode fixed at construction. The
 * completion event fires on the worker thread, not the caller's thread, once the loop ends by
 * finishing, by a non-2xx status or by an exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using NLog;
using OBS;
using PelbeLixContext;
using Util.Download.Entity;

namespace Util.Download
{
    /// <summary>
    /// Transfers a book's objects one after another on a worker thread and raises
    /// DownloadUploadCompleted once: BookCompleted when all went through, Exception at the first failure.
    /// </summary>
    public class BookObjectDownloadUpload
    {
        private static Logger logger = LogManager.GetLogger(typeof(BookObjectDownloadUpload).FullName);

        private readonly string tag;
        private readonly WorkMode workMode;
        private readonly List<BookObject> bookObjects;

        public event DownloadUploadCompletedDelegate DownloadUploadCompleted;

        internal BookObjectDownloadUpload(string tag, WorkMode workMode, List<BookObject> bookObjects)
        {
            this.tag = tag;
            this.workMode = workMode;
            this.bookObjects = bookObjects;
        }

        public Task Start()
        {
            return Task.Run(() =>
            {
                // Success is assumed at the start, so an empty list completes with BookCompleted.
                DownloadUploadCompleteState state = DownloadUploadCompleteState.BookCompleted;
                try
                {
                    // Each Start builds one client, and all of that run's transfers share it.
                    ObsClient client = new ObsClient(SecurContext.GetObsAK(), SecurContext.GetObsSK(), new ObsConfig { Endpoint = ObsConstant.EndPoint });
                    foreach (BookObject bookObject in bookObjects)
                    {
                        // The choice is made anew for each object but depends only on the readonly
                        // workMode, so every object in one run goes the same way.
                        IObsDownloadUpload transfer = workMode == WorkMode.Upload
                            ? (IObsDownloadUpload)new ObsObjectUpload(client, bookObject.ObsInfo)
                            : new ObsObjectDownload(client, bookObject.ObsInfo);
                        HttpStatusCode code = transfer.Start();
                        // Only 200 to 299 counts as success. For example, a 404 on the second
                        // object logs its key, sets Exception and skips the objects after it.
                        if ((int)code < 200 || (int)code >= 300)
                        {
                            logger.Error(tag + " " + bookObject.ObsInfo.ObjectKey + " returned " + code);
                            state = DownloadUploadCompleteState.Exception;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, tag);
                    state = DownloadUploadCompleteState.Exception;
                }
                // The event is raised outside the try, after state is final. Handlers run on the
                // pool thread, and a handler that throws faults the returned Task.
                DownloadUploadCompleted?.Invoke(this, new DownloadUploadCompletedEventArgs(state));
            });
        }
    }
}
