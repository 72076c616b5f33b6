namespace Util.Download.Entity
{
    /// <summary>
    /// Where an object lives in OBS and the local file it is uploaded from or downloaded to.
    /// </summary>
    public class ObsInfo
    {
        public string BucketName { get; set; }
        public string ObjectKey { get; set; }
        public string DownloadUploadFile { get; set; }
    }
}
