using System;
using System.IO;
using System.Net;
using System.Text;
using CalroVel.Models;
using Newtonsoft.Json;
using NLog;
using Util.AppConfig;

namespace CalroVel.Utils
{
    /// <summary>
    /// Client of the question and collection service: every call POSTs the request as JSON to
    /// ApplicationConfig.Host + its Path.
    /// </summary>
    public static class RestManager
    {
        private static Logger logger = LogManager.GetLogger("CalroVel.Utils.RestManager");

        public static ApplicationConfig ApplicationConfig = new ApplicationConfig();

        /// <summary>
        /// Returns the answer read as respType, or null when the call or the reading fails.
        /// </summary>
        public static TResp CallRest<TReq, TResp>(TReq req, Type respType) where TReq : RestRequest<TResp> where TResp : class
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(ApplicationConfig.Host + req.Path) as HttpWebRequest;
                request.Method = "POST";
                request.ContentType = "application/json;charset=UTF-8";
                request.Timeout = 30000;
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return JsonConvert.DeserializeObject(reader.ReadToEnd(), respType) as TResp;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, req.Path);
                return null;
            }
        }
    }

    public class ApplicationConfig
    {
        /// <summary>
        /// Base address of the service, the PepEndPoint setting.
        /// </summary>
        public string Host
        {
            get { return AppConfigManager.AppConfig.PepEndPoint; }
        }
    }
}
