// Stand-in for the Huawei OBS .NET SDK's client (namespace OBS, not served by NuGet): a local object
// store. Objects live in <Endpoint>/<bucket>/<object key>, where Endpoint names a folder (relative
// paths from the program folder). The access keys are taken and not checked.
using System;
using System.IO;
using System.Net;
using OBS.Model;

namespace OBS
{
    public class ObsConfig
    {
        public string Endpoint { get; set; }
    }

    public class ObsException : Exception
    {
        public ObsException(string message, HttpStatusCode statusCode, string errorCode) : base(message)
        {
            StatusCode = statusCode;
            ErrorCode = errorCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
        public string ErrorCode { get; private set; }
    }

    public class ObsClient
    {
        private readonly string root;

        public ObsClient(string accessKeyId, string secretAccessKey, ObsConfig obsConfig)
        {
            root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, obsConfig.Endpoint);
        }

        /// <summary>
        /// Stores the file at request.FilePath as the object.
        /// </summary>
        public PutObjectResponse PutObject(PutObjectRequest request)
        {
            if (!File.Exists(request.FilePath))
            {
                throw new ObsException("file does not exist: " + request.FilePath, 0, null);
            }
            string target = ObjectPath(request.BucketName, request.ObjectKey);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using (FileStream src = File.OpenRead(request.FilePath))
            using (FileStream dst = File.Create(target))
            {
                Copy(this, src, dst, request.UploadProgress);
            }
            return new PutObjectResponse { StatusCode = HttpStatusCode.OK };
        }

        /// <summary>
        /// Opens the object; its content is read through the response.
        /// </summary>
        public GetObjectResponse GetObject(GetObjectRequest request)
        {
            string source = ObjectPath(request.BucketName, request.ObjectKey);
            if (!File.Exists(source))
            {
                throw new ObsException("The specified key does not exist.", HttpStatusCode.NotFound, "NoSuchKey");
            }
            return new GetObjectResponse(File.OpenRead(source), request.DownloadProgress) { StatusCode = HttpStatusCode.OK };
        }

        private string ObjectPath(string bucketName, string objectKey)
        {
            return Path.Combine(root, bucketName, objectKey);
        }

        internal static void Copy(object sender, Stream src, Stream dst, EventHandler<TransferStatus> progress)
        {
            TransferStatus status = new TransferStatus { TotalBytes = src.Length };
            byte[] buffer = new byte[64 * 1024];
            int read;
            while ((read = src.Read(buffer, 0, buffer.Length)) > 0)
            {
                dst.Write(buffer, 0, read);
                status.NewlyTransferredBytes = read;
                status.TransferredBytes += read;
                progress?.Invoke(sender, status);
            }
        }
    }
}
