/*
 * Request and response shapes for two collection calls: adding a question to the collection, and
 * listing the collected questions. Each Request fixes its service Path, and through RestRequest
 * its Response type.
 */
using System.Collections.Generic;

// 我的收藏
namespace CalroVel.Models.MyCollection.AddCollection
{
    public class Request : RestRequest<Response>
    {
        public override string Path { get { return "/api/v1/myCollection/addCollection"; } }

        public string QuestionId { get; set; }
    }

    /// <summary>
    /// No body type is declared, so the body is read into a plain object.
    /// </summary>
    public class Response : RestResponse<object>
    {
    }
}

namespace CalroVel.Models.MyCollection.GetCollectionList
{
    /// <summary>
    /// The questions the current user bookmarked.
    /// </summary>
    public class Request : RestRequest<Response>
    {
        public override string Path { get { return "/api/v1/myCollection/getCollectionList"; } }
    }

    public class Response : RestResponse<Response.CollectionBody>
    {
        public class CollectionBody
        {
            /// <summary>
            /// The list sits two levels down, at Body.Map.Content; a level the JSON omits stays
            /// null.
            /// </summary>
            public CollectionPage Map { get; set; }
        }

        public class CollectionPage
        {
            public List<Content> Content { get; set; }
        }

        public class Content
        {
            public string QuestionId { get; set; }
            public int ReplyQuantity { get; set; }
            public CollectedQuestion BookQuestion { get; set; }
        }

        public class CollectedQuestion
        {
            public string BookName { get; set; }
            public string ChapterName { get; set; }
            public string QuestionCreateTime { get; set; }
        }
    }
}
