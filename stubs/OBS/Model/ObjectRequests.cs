// Stand-in for the OBS SDK's put/get object requests and responses (namespace OBS.Model).
using System;
using System.IO;
using System.Net;

namespace OBS.Model
{
    public class ObsWebServiceResponse
    {
        public HttpStatusCode StatusCode { get; internal set; }
    }

    public class PutObjectRequest
    {
        public string BucketName { get; set; }
        public string ObjectKey { get; set; }
        public string FilePath { get; set; }
        public EventHandler<TransferStatus> UploadProgress { get; set; }
    }

    public class PutObjectResponse : ObsWebServiceResponse
    {
    }

    public class GetObjectRequest
    {
        public string BucketName { get; set; }
        public string ObjectKey { get; set; }
        public EventHandler<TransferStatus> DownloadProgress { get; set; }
    }

    public class GetObjectResponse : ObsWebServiceResponse, IDisposable
    {
        private readonly Stream content;
        private readonly EventHandler<TransferStatus> progress;

        internal GetObjectResponse(Stream content, EventHandler<TransferStatus> progress)
        {
            this.content = content;
            this.progress = progress;
        }

        /// <summary>
        /// Writes the object's content to the file, replacing it.
        /// </summary>
        public void WriteResponseStreamToFile(string filePath)
        {
            using (FileStream dst = File.Create(filePath))
            {
                ObsClient.Copy(this, content, dst, progress);
            }
        }

        public void Dispose()
        {
            content.Dispose();
        }
    }
}
