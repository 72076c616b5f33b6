using System.Configuration;

namespace Util.Download
{
    public static class ObsConstant
    {
        /// <summary>
        /// The application's bucket, appSettings "ObsBucketName".
        /// </summary>
        public static string ApplicationBucketName
        {
            get { return ConfigurationManager.AppSettings["ObsBucketName"]; }
        }

        /// <summary>
        /// The OBS endpoint, appSettings "ObsEndPoint".
        /// </summary>
        public static string EndPoint
        {
            get { return ConfigurationManager.AppSettings["ObsEndPoint"]; }
        }
    }
}
