using Newtonsoft.Json.Linq;

namespace Util.Http
{
    /// <summary>
    /// 埋点数据上传
    /// </summary>
    public class BuryDataApi
    {
        /// <summary>
        /// POSTs a JSON array of records to url; true only when the server accepts it.
        /// </summary>
        public bool PostTimeTrackData(string jsonArray, string url, ref string respJson)
        {
            JToken data;
            string errMsg;
            return HttpEngine.Post(url, jsonArray, out respJson, out data, out errMsg);
        }
    }
}
