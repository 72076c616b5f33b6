/*
 * Thin wrappers over HttpEngine.Post for sharing and sync. Each serializes its argument as the
 * JSON body. Where a method returns data, Post deserializes the answer's data field into the out
 * or ref parameter.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PelbeLixContext;
using Util.Http.Entity.BookShare;

namespace Util.Http
{
    /// <summary>
    /// 书本分享与同步接口
    /// </summary>
    public class BookShareApi
    {
        /// <summary>
        /// 删除已分享的书本
        /// </summary>
        public bool Delete(string bookId)
        {
            string respJson, errMsg;
            object data;
            // The body is {"BookId":...}. The answer's data and message are dropped, leaving only
            // the bool.
            return HttpEngine.Post(BusinessUrl.BookShareDeleteUrl, JsonConvert.SerializeObject(new { BookId = bookId }), out respJson, out data, out errMsg);
        }

        /// <summary>
        /// 可清理的已分享书本
        /// </summary>
        public bool ListClean(ref List<ShareCleanItem> items, ref string errMsg)
        {
            string respJson;
            // The body is an empty JSON object. On failure, items is reset to null.
            return HttpEngine.Post(BusinessUrl.BookShareListCleanUrl, "{}", out respJson, out items, out errMsg);
        }

        /// <summary>
        /// 添加同步; modified is the server's new stamp for the book.
        /// </summary>
        public bool AddAsync(List<BookAsyncItem> items, out long modified, out string errMsg)
        {
            string respJson;
            // The answer's data must be a JSON number to be read into modified.
            return HttpEngine.Post(BusinessUrl.BookAsyncAddListUrl, JsonConvert.SerializeObject(items), out respJson, out modified, out errMsg);
        }

        /// <summary>
        /// 查询同步记录: the items changed after param.Modified
        /// </summary>
        public bool ListAsync(BookAsyncFindParam param, out List<BookAsyncItem> items, out string errMsg)
        {
            string respJson;
            return HttpEngine.Post(BusinessUrl.BookAsyncFindMapUrl, JsonConvert.SerializeObject(param), out respJson, out items, out errMsg);
        }
    }
}
