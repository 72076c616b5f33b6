/*
 * Two IObsDownloadUpload implementations, each wrapping an ObsClient and one ObsInfo. The upload
 * sends a local file with PutObject. The download fetches the object with GetObject and writes the
 * stream to the local file. Start blocks until the transfer ends and returns the HTTP status,
 * which BookObjectDownloadUpload checks against the 2xx range.
 */
using System;
using System.Net;
using OBS;
using OBS.Model;
using Util.Download.Entity;

namespace Util.Download
{
    /// <summary>
    /// Uploads ObsInfo.DownloadUploadFile as the object.
    /// </summary>
    public class ObsObjectUpload : IObsDownloadUpload
    {
        private readonly ObsClient client;
        private readonly ObsInfo obsInfo;

        public ObsObjectUpload(ObsClient client, ObsInfo obsInfo)
        {
            this.client = client;
            this.obsInfo = obsInfo;
        }

        /// <summary>
        /// Set this before Start to receive transfer progress; it is handed to the request as it
        /// is.
        /// </summary>
        public EventHandler<TransferStatus> Progress { get; set; }

        public HttpStatusCode Start()
        {
            PutObjectRequest request = new PutObjectRequest
            {
                BucketName = obsInfo.BucketName,
                ObjectKey = obsInfo.ObjectKey,
                FilePath = obsInfo.DownloadUploadFile,
                UploadProgress = Progress
            };
            // Only the status code of the response is kept.
            return client.PutObject(request).StatusCode;
        }
    }

    /// <summary>
    /// Downloads the object into ObsInfo.DownloadUploadFile.
    /// </summary>
    public class ObsObjectDownload : IObsDownloadUpload
    {
        private readonly ObsClient client;
        private readonly ObsInfo obsInfo;

        public ObsObjectDownload(ObsClient client, ObsInfo obsInfo)
        {
            this.client = client;
            this.obsInfo = obsInfo;
        }

        public EventHandler<TransferStatus> Progress { get; set; }

        public HttpStatusCode Start()
        {
            GetObjectRequest request = new GetObjectRequest
            {
                BucketName = obsInfo.BucketName,
                ObjectKey = obsInfo.ObjectKey,
                DownloadProgress = Progress
            };
            using (GetObjectResponse response = client.GetObject(request))
            {
                // The file is written inside the using, while the response stream is still open,
                // and before the status is returned.
                response.WriteResponseStreamToFile(obsInfo.DownloadUploadFile);
                return response.StatusCode;
            }
        }
    }
}
