using System.Collections.Generic;
using Newtonsoft.Json;

namespace BookCore.Entity
{
    /// <summary>
    /// Sync bookkeeping (modified.json): ids added or changed since the last upload, names of
    /// removed resources, and the server's modified stamp.
    /// </summary>
    public class AnnotModifyInfo
    {
        public long? Modified { get; set; }
        public List<string> AddIds { get; set; } = new List<string>();
        public List<string> RemovedIds { get; set; } = new List<string>();
        /// <summary>
        /// The annotations of AddIds, filled at run time only.
        /// </summary>
        [JsonIgnore]
        public List<AnnotInfo> AnnotInfos { get; set; } = new List<AnnotInfo>();
    }
}
