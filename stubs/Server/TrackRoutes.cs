// Stand-in for the service's tracking uploads: keeps every record it receives, per address.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PelbeLixContext;

namespace Stubs.Server
{
    public partial class StubServer
    {
        /// <summary>
        /// Received records by path; a GET on the same path lists them.
        /// </summary>
        private readonly Dictionary<string, JArray> tracked = new Dictionary<string, JArray>();

        [Routes]
        private void TrackRoutes()
        {
            // 上线时间, 打开书籍, 打开素材
            foreach (string path in new[] { BusinessUrl.TrackOnlineTimeUrl, BusinessUrl.TrackOpenBookUrl, BusinessUrl.TrackOpenResUrl })
            {
                Map("POST", PathOf(path), call =>
                {
                    JArray records = JArray.Parse(call.Body);
                    if (!tracked.ContainsKey(call.Path))
                    {
                        tracked[call.Path] = new JArray();
                    }
                    foreach (JToken record in records)
                    {
                        tracked[call.Path].Add(record);
                    }
                    return Ok(records.Count);
                });
                Map("GET", PathOf(path), call => Ok(tracked.ContainsKey(call.Path) ? tracked[call.Path] : new JArray()));
            }
        }
    }
}
