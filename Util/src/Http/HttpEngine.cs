/*
 * Shared HTTP layer. The API objects call Post, which writes the JSON body, reads the whole answer
 * as UTF-8 text and unwraps the envelope into Resp<T>. Transport errors, HTTP error statuses and a
 * nonzero code all end as false, with errMsg set.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using NLog;

namespace Util.Http
{
    /// <summary>
    /// 服务端接口入口。Every call POSTs JSON and reads an answer {"code":0,"message":"","data":...};
    /// code 0 is success.
    /// </summary>
    public static class HttpEngine
    {
        /// <summary>
        /// Shared instances, created once when HttpEngine is first used.
        /// </summary>
        public static BookShareApi BookShareApi = new BookShareApi();

        public static BuryDataApi BuryDataApi = new BuryDataApi();

        private static Logger logger = LogManager.GetLogger(typeof(HttpEngine).FullName);

        class Resp<T>
        {
            public int Code { set; get; }

            public string Message { set; get; }

            public T Data { set; get; }
        }

        /// <summary>
        /// POSTs json to url. False when the server can't be reached or answers an error.
        /// </summary>
        internal static bool Post<T>(string url, string json, out string respJson, out T data, out string errMsg)
        {
            respJson = null;
            data = default(T);
            errMsg = null;
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "POST";
                request.ContentType = "application/json;charset=UTF-8";
                // The timeout is 30000 ms, so a call can block its thread for 30 seconds before it
                // fails.
                request.Timeout = 30000;
                byte[] body = Encoding.UTF8.GetBytes(json);
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                // GetResponse throws WebException on a 4xx or 5xx status, so those cases reach the
                // catch and respJson stays null.
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    respJson = reader.ReadToEnd();
                }
                // Json.NET fills Code, Message and Data from code, message and data regardless of
                // case.
                Resp<T> resp = JsonConvert.DeserializeObject<Resp<T>>(respJson);
                // An empty or "null" body deserializes to null, and then the raw text becomes
                // errMsg. For any code other than 0, the server's message is used.
                if (resp == null || resp.Code != 0)
                {
                    errMsg = resp == null ? respJson : resp.Message;
                    return false;
                }
                data = resp.Data;
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, url);
                errMsg = ex.Message;
                return false;
            }
        }
    }
}
