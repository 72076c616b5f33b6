/*
 * Request and response shapes for the question-and-reply service: listing my questions, reading a
 * question's detail, paging its replies, replying to a reply, toggling an upvote and reporting.
 * Each Request names its Path and, through RestRequest, the Response type that RestManager
 * deserializes into. Nested classes mirror the JSON nesting, so a caller walks from Body to the
 * page object to Content. Fields the service may leave out are nullable, such as RecordNum and the
 * check flags of the detail.
 */
using System.Collections.Generic;

// 我的提问与回复: one namespace per call, each holding its Request and Response.
namespace CalroVel.Models.MyQuestionAndReply.List
{
    /// <summary>
    /// Questions of the current user; QuestionType "1" = asked by me.
    /// </summary>
    public class Request : RestRequest<Response>
    {
        public override string Path { get { return "/api/v1/myQuestionAndReply/list"; } }

        public string QuestionType { get; set; }
    }

    public class Response : RestResponse<Response.ListBody>
    {
        public class ListBody
        {
            /// <summary>
            /// Questions sit under Body.Page.Content, and each item keeps its data under
            /// BookQuestionImg, not at its top level.
            /// </summary>
            public ContentPage Page { get; set; }
        }

        public class ContentPage
        {
            public List<Content> Content { get; set; }
        }

        public class Content
        {
            public QuestionImg BookQuestionImg { get; set; }
        }

        public class QuestionImg
        {
            public string Uuid { get; set; }
            public string BookName { get; set; }
            public string ChapterName { get; set; }
            public string CreateTime { get; set; }
            public string QuestionContent { get; set; }
            /// <summary>
            /// ReplyOneNum and Ups are int, so a missing field reads as 0, not null.
            /// </summary>
            public int ReplyOneNum { get; set; }
            public int Ups { get; set; }
            public User TerminalUser { get; set; }
        }

        public class User
        {
            public string HeadPortrait { get; set; }
            public string RealName { get; set; }
        }
    }
}

namespace CalroVel.Models.MyQuestionAndReply.GetQuestionDetail
{
    public class Request : RestRequest<Response>
    {
        public override string Path { get { return "/api/v1/myQuestionAndReply/getQuestionDetail"; } }

        public string QuestionId { get; set; }
    }

    public class Response : RestResponse<Response.DetailBody>
    {
        public class DetailBody
        {
            /// <summary>
            /// Here Page is one Detail object, not a paged list.
            /// </summary>
            public Detail Page { get; set; }
        }

        public class Detail
        {
            public string HeadPortrait { get; set; }
            public string TerminalUserRealName { get; set; }
            // Upvotes of the question.
            public int? RecordNum { get; set; }
            /// <summary>
            /// A missing flag stays null, and a plain if on a bool? does not compile; compare it
            /// with == true.
            /// </summary>
            public bool? CheckCollection { get; set; }
            public bool? CheckUps { get; set; }
            public List<string> ImgPath { get; set; }
            /// <summary>
            /// Content is a list even though it describes one question; the book, chapter and text
            /// come from its elements.
            /// </summary>
            public List<Question> Content { get; set; }
        }

        public class Question
        {
            public string BookName { get; set; }
            public string ChapterName { get; set; }
            public string QuestionContent { get; set; }
            public string QuestionCreateTime { get; set; }
        }
    }
}

namespace CalroVel.Models.MyQuestionAndReply.GetMyReplyList
{
    /// <summary>
    /// One page of replies to question Uuid; Page is 0-based, Flag "1" orders by upvotes.
    /// </summary>
    public class Request : RestRequest<Response>
    {
        public override string Path { get { return "/api/v1/myQuestionAndReply/getMyReplyList"; } }

        public string Uuid { get; set; }
        /// <summary>
        /// Page and Size are ints and are serialized even when left unset, as 0, so an untouched
        /// Page asks for the first page.
        /// </summary>
        public int Page { get; set; }
        public int Size { get; set; }
        public string Flag { get; set; }
    }

    public class Response : RestResponse<Response.ReplyBody>
    {
        public class ReplyBody
        {
            public ReplyPage ReplyList { get; set; }
        }

        public class ReplyPage
        {
            /// <summary>
            /// With Size 10 and TotalElements 25, ceil(25 / 10) gives three pages, numbered 0 to 2.
            /// </summary>
            public int TotalElements { get; set; }
            public List<Content> Content { get; set; }
        }

        public class Content
        {
            public ReplyImg BookQuestionImg { get; set; }
            public List<string> ImgPath { get; set; }
            public List<RestReplyItem> RestReply { get; set; }
            /// <summary>
            /// UserCheck is the only place an item carries ReplyId, the id that AddRestReply,
            /// UpsVote and AddReport ask for.
            /// </summary>
            public Check UserCheck { get; set; }
        }

        public class ReplyImg
        {
            public string CreateTime { get; set; }
            public int Ups { get; set; }
            public bool? IsTeacherUp { get; set; }
            public string ReplyContent { get; set; }
            public User TerminalUser { get; set; }
        }

        public class RestReplyItem
        {
            public User TerminalUser { get; set; }
            public string ReplyContent { get; set; }
        }

        public class Check
        {
            public string ReplyId { get; set; }
            // Whether the current user upvoted this reply.
            public bool CheckUps { get; set; }
        }

        public class User
        {
            public string HeadPortrait { get; set; }
            public string RealName { get; set; }
        }
    }
}

namespace CalroVel.Models.MyQuestionAndReply.AddRestReply
{
    /// <summary>
    /// A reply to reply ReplyId of question QuestionId.
    /// </summary>
    public class Request : RestRequest<Response>
    {
        public override string Path { get { return "/api/v1/myQuestionAndReply/addRestReply"; } }

        public string QuestionId { get; set; }
        public string ReplyId { get; set; }
        public string ReplyContent { get; set; }
    }

    public class Response : RestResponse<object>
    {
    }
}

namespace CalroVel.Models.MyQuestionAndReply.UpsVote
{
    /// <summary>
    /// Toggles my upvote: UpsType 1 on question QuestionId, 2 on reply ReplyId.
    /// </summary>
    public class Request : RestRequest<Response>
    {
        public override string Path { get { return "/api/v1/myQuestionAndReply/upsVote"; } }

        /// <summary>
        /// Set QuestionId with UpsType 1, or ReplyId with UpsType 2; the unused id is still sent,
        /// as null.
        /// </summary>
        public string QuestionId { get; set; }
        public string ReplyId { get; set; }
        public int UpsType { get; set; }
    }

    public class Response : RestResponse<Response.VoteBody>
    {
        /// <summary>
        /// Read UpsNum after a question vote (UpsType 1) and UpsMap after a reply vote (UpsType 2);
        /// the other field stays 0 or null.
        /// </summary>
        public class VoteBody
        {
            // New count of a question.
            public int UpsNum { get; set; }
            // New count and state of a reply.
            public VoteResult UpsMap { get; set; }
        }

        public class VoteResult
        {
            public int UpsNum { get; set; }
            public bool UpsFlag { get; set; }
        }
    }
}

namespace CalroVel.Models.MyQuestionAndReply.AddReport
{
    /// <summary>
    /// Reports a question or a reply; ReportType "2" = a reply.
    /// </summary>
    public class Request : RestRequest<Response>
    {
        public override string Path { get { return "/api/v1/myQuestionAndReply/addReport"; } }

        public string QuestionId { get; set; }
        /// <summary>
        /// For a report on a question, ReplyId may stay null; ReportRequest in MainWindowNew passes
        /// it through as given.
        /// </summary>
        public string ReplyId { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// ReportType is a string, so the value goes out as "2", not as the number 2.
        /// </summary>
        public string ReportType { get; set; }
    }

    public class Response : RestResponse<object>
    {
    }
}
