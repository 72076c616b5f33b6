// Stand-in for the service's book sync and book-share calls: the synced resource list of each
// user's book, kept in memory. A book with synced resources counts as shared; cleaning a shared
// book drops its resources.
using System;
using System.Collections.Generic;
using System.Linq;
using PelbeLixContext;

namespace Stubs.Server
{
    public partial class StubServer
    {
        /// <summary>
        /// Fields as the client's BookAsyncItem sends and reads them.
        /// </summary>
        class SyncItem
        {
            public string BookId;
            public long? Modified;
            public string ChapterId;
            public string ResId;
            public int? Status;
            public string Ext;
            public int? Type;
            public string UserId;
            public string Path;
        }

        class FindParam
        {
            public string UserId;
            public string BookId;
            public long Modified;
            public List<string> ResIds;
        }

        private readonly List<SyncItem> synced = new List<SyncItem>();
        private long lastModified;

        [Routes]
        private void BookShareRoutes()
        {
            // 添加同步: stamps the items with a new modified value and returns it
            Map("POST", PathOf(BusinessUrl.BookAsyncAddListUrl), call =>
            {
                List<SyncItem> items = call.Read<List<SyncItem>>();
                lastModified = Math.Max(lastModified + 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                foreach (SyncItem item in items)
                {
                    // The object key the client uploaded the file under: type 1 is the client json,
                    // 2 the fdf, else the resource by id and extension; a removal has no extension.
                    string name = item.Type == 1 ? "clientRes.json" : item.Type == 2 ? item.UserId + ".fdf"
                        : item.ResId + "." + (item.Ext ?? "").TrimStart('.');
                    item.Path = "user-file/" + item.UserId + "/" + item.BookId + "/" + name;
                    item.Modified = lastModified;
                    synced.RemoveAll(o => o.UserId == item.UserId && o.BookId == item.BookId && o.Type == item.Type && o.ResId == item.ResId);
                    synced.Add(item);
                }
                return Ok(lastModified);
            });
            // 查询同步: what changed after the client's modified value
            Map("POST", PathOf(BusinessUrl.BookAsyncFindMapUrl), call =>
            {
                FindParam p = call.Read<FindParam>();
                return Ok(synced.Where(o => o.UserId == p.UserId && o.BookId == p.BookId && o.Modified > p.Modified).ToList());
            });
            // 可清理的已分享书本; the stand-in knows no book names, so the id stands for the name
            Map("POST", PathOf(BusinessUrl.BookShareListCleanUrl), call => Ok(synced.Select(o => o.BookId).Distinct().Select(id => new { BookId = id, BookName = id }).ToList()));
            Map("POST", PathOf(BusinessUrl.BookShareDeleteUrl), call =>
            {
                string bookId = call.Read<SyncItem>().BookId;
                int removed = synced.RemoveAll(o => o.BookId == bookId);
                return removed > 0 ? Ok(removed) : Fail("no shared book " + bookId);
            });
        }
    }
}
