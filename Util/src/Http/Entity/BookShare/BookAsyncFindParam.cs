/*
 * The sync query body, serialized as it is by BookShareApi.ListAsync. Modified selects the items
 * changed after that stamp.
 */
using System.Collections.Generic;

namespace Util.Http.Entity.BookShare
{
    /// <summary>
    /// 同步记录查询条件
    /// </summary>
    public class BookAsyncFindParam
    {
        public string UserId { get; set; }

        public string BookId { get; set; }

        public long Modified { get; set; }

        public List<string> ResIds { get; set; }
    }
}
