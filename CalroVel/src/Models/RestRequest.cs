using System;
using Newtonsoft.Json;

namespace CalroVel.Models
{
    /// <summary>
    /// Base of every REST request: RestManager posts it as JSON to Host + Path and reads the
    /// answer as RespType.
    /// </summary>
    public abstract class RestRequest<TResp>
    {
        [JsonIgnore]
        public abstract string Path { get; }

        [JsonIgnore]
        public Type RespType
        {
            get { return typeof(TResp); }
        }
    }

    /// <summary>
    /// Answer of every REST call: {"code":200,"message":"","body":{...}}; code 200 is success.
    /// </summary>
    public class RestResponse<TBody>
    {
        public int Code { get; set; }

        public string Message { get; set; }

        public TBody Body { get; set; }
    }
}
