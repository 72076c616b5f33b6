// Stand-in for the service's personal-centre calls the shell makes through RestManager and
// FormData: my questions and their replies, sub-replies, upvotes, collections and reports, for one
// signed-in user. In memory; the first data is read from the JSON file named by the environment
// variable CALROVEL_SHELL_DATA when set (a ShellData: User, Questions, Collections; ShellData.json is
// a sample).
// Answers are {"code":200,"message":"","body":...}; an unknown id gives code 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Stubs.Server
{
    public partial class StubServer
    {
        class ShellUser
        {
            public string HeadPortrait;
            public string RealName;
            // 1 = teacher
            public int UserType;
        }

        class ShellRestReply
        {
            public ShellUser TerminalUser;
            public string ReplyContent;
        }

        class ShellReply
        {
            public string ReplyId;
            public string ReplyContent;
            public string CreateTime;
            public ShellUser TerminalUser;
            public List<string> ImgPath = new List<string>();
            public int Ups;
            // upvoted by the user
            public bool CheckUps;
            public bool IsTeacherUp;
            public List<ShellRestReply> RestReply = new List<ShellRestReply>();
        }

        class ShellQuestion
        {
            public string Uuid;
            public string BookName;
            public string ChapterName;
            public string QuestionContent;
            public string CreateTime;
            // asked by the user
            public bool Mine;
            public ShellUser TerminalUser;
            public List<string> ImgPath = new List<string>();
            public int Ups;
            public bool CheckUps;
            public List<ShellReply> Replies = new List<ShellReply>();
        }

        class ShellReport
        {
            public string QuestionId;
            public string ReplyId;
            public string Content;
            public string ReportType;
        }

        class ShellData
        {
            public ShellUser User = new ShellUser();
            public List<ShellQuestion> Questions = new List<ShellQuestion>();
            // ids of the questions the user collected
            public List<string> Collections = new List<string>();
            public List<ShellReport> Reports = new List<ShellReport>();
        }

        /// <summary>
        /// One part of a multipart/form-data body: Key is its name, Value a field's text or a file's
        /// name, Data its bytes.
        /// </summary>
        class FormPart
        {
            public string Key;
            public string Value;
            public byte[] Data;
        }

        /// <summary>
        /// The fields of every request these calls read.
        /// </summary>
        class ShellRequest
        {
            public string QuestionType;
            public string QuestionId;
            public string ReplyId;
            public string ReplyContent;
            public string Uuid;
            public int Page;
            public int Size;
            public string Flag;
            public int UpsType;
        }

        private ShellData shell;

        private static object Rest(object body)
        {
            return new { code = 200, message = "", body };
        }

        private static object NotFound(string id)
        {
            return new { code = 404, message = "not found " + id };
        }

        private ShellQuestion FindQuestion(string id)
        {
            return shell.Questions.FirstOrDefault(q => q.Uuid == id);
        }

        private ShellReply FindReply(string id)
        {
            return shell.Questions.SelectMany(q => q.Replies).FirstOrDefault(o => o.ReplyId == id);
        }

        private ShellReply NewReply(string content)
        {
            return new ShellReply { ReplyId = Guid.NewGuid().ToString("N"), ReplyContent = content, CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), TerminalUser = shell.User };
        }

        /// <summary>
        /// The parts of a multipart/form-data body.
        /// </summary>
        private static List<FormPart> ReadForm(Call call)
        {
            // Latin-1 turns each byte into one char and back, so a file's bytes are cut out unchanged.
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            string boundary = "--" + call.Headers["Content-Type"].Split(new[] { "boundary=" }, StringSplitOptions.None)[1];
            var form = new List<FormPart>();
            foreach (string part in latin1.GetString(call.Data).Split(new[] { boundary }, StringSplitOptions.None))
            {
                int split = part.IndexOf("\r\n\r\n");
                if (split < 0)
                {
                    continue;
                }
                string head = Encoding.UTF8.GetString(latin1.GetBytes(part.Substring(0, split)));
                byte[] data = latin1.GetBytes(part.Substring(split + 4, part.Length - split - 6));
                Match file = Regex.Match(head, "filename=\"([^\"]*)\"");
                string value = file.Success ? file.Groups[1].Value : Encoding.UTF8.GetString(data);
                form.Add(new FormPart { Key = Regex.Match(head, " name=\"([^\"]*)\"").Groups[1].Value, Value = value, Data = data });
            }
            return form;
        }

        [Routes]
        private void ShellRoutes()
        {
            string file = Environment.GetEnvironmentVariable("CALROVEL_SHELL_DATA");
            shell = string.IsNullOrEmpty(file) ? new ShellData() : JsonConvert.DeserializeObject<ShellData>(File.ReadAllText(file));
            const string api = "/api/v1/myQuestionAndReply/";
            // QuestionType "1": the questions the user asked
            Map("POST", api + "list", call =>
            {
                var r = call.Read<ShellRequest>();
                var content = shell.Questions.Where(q => r.QuestionType != "1" || q.Mine).Select(q => new
                {
                    bookQuestionImg = new { q.Uuid, q.BookName, q.ChapterName, q.CreateTime, q.QuestionContent, replyOneNum = q.Replies.Count, q.Ups, q.TerminalUser }
                }).ToList();
                return Rest(new { page = new { content } });
            });
            Map("POST", api + "getQuestionDetail", call =>
            {
                var q = FindQuestion(call.Read<ShellRequest>().QuestionId);
                if (q == null)
                {
                    return NotFound("question");
                }
                return Rest(new
                {
                    page = new
                    {
                        q.TerminalUser.HeadPortrait,
                        terminalUserRealName = q.TerminalUser.RealName,
                        recordNum = q.Ups,
                        checkCollection = shell.Collections.Contains(q.Uuid),
                        q.CheckUps,
                        q.ImgPath,
                        content = new[] { new { q.BookName, q.ChapterName, q.QuestionContent, questionCreateTime = q.CreateTime } }
                    }
                });
            });
            // One page (0-based) of a question's replies, newest first, or most upvoted first for Flag "1".
            Map("POST", api + "getMyReplyList", call =>
            {
                var r = call.Read<ShellRequest>();
                var q = FindQuestion(r.Uuid);
                if (q == null)
                {
                    return NotFound("question");
                }
                var sorted = r.Flag == "1" ? q.Replies.OrderByDescending(o => o.Ups) : q.Replies.OrderByDescending(o => DateTime.Parse(o.CreateTime));
                var content = sorted.Skip(r.Page * r.Size).Take(r.Size).Select(o => new
                {
                    bookQuestionImg = new { o.CreateTime, o.Ups, o.IsTeacherUp, o.ReplyContent, o.TerminalUser },
                    o.ImgPath,
                    o.RestReply,
                    userCheck = new { o.ReplyId, o.CheckUps }
                }).ToList();
                return Rest(new { replyList = new { totalElements = q.Replies.Count, content } });
            });
            // An answer with pictures (multipart: questionId, replyContent, files). Each picture is
            // listed under this server's /files/, where a GET answers its bytes.
            Map("POST", api + "newAddQuestionReply", call =>
            {
                var form = ReadForm(call);
                var q = FindQuestion(form.FirstOrDefault(o => o.Key == "questionId").Value);
                if (q == null)
                {
                    return NotFound("question");
                }
                var reply = NewReply(form.FirstOrDefault(o => o.Key == "replyContent").Value);
                foreach (FormPart file in form.Where(o => o.Key == "files"))
                {
                    string url = "http://" + call.Headers["Host"] + "/files/" + reply.ReplyId + "/" + file.Value;
                    reply.ImgPath.Add(url);
                    Map("GET", PathOf(url), c => file.Data);
                }
                q.Replies.Add(reply);
                return Rest(null);
            });
            Map("POST", api + "addRestReply", call =>
            {
                var r = call.Read<ShellRequest>();
                var reply = FindQuestion(r.QuestionId)?.Replies.FirstOrDefault(o => o.ReplyId == r.ReplyId);
                if (reply == null)
                {
                    return NotFound("reply");
                }
                reply.RestReply.Add(new ShellRestReply { TerminalUser = shell.User, ReplyContent = r.ReplyContent });
                return Rest(null);
            });
            // Toggles the user's upvote: UpsType 1 on a question, 2 on a reply.
            Map("POST", api + "upsVote", call =>
            {
                var r = call.Read<ShellRequest>();
                if (r.UpsType == 1)
                {
                    var q = FindQuestion(r.QuestionId);
                    if (q == null)
                    {
                        return NotFound("question");
                    }
                    q.CheckUps = !q.CheckUps;
                    q.Ups += q.CheckUps ? 1 : -1;
                    return Rest(new { upsNum = q.Ups });
                }
                var reply = FindReply(r.ReplyId);
                if (reply == null)
                {
                    return NotFound("reply");
                }
                reply.CheckUps = !reply.CheckUps;
                reply.Ups += reply.CheckUps ? 1 : -1;
                if (shell.User.UserType == 1)
                {
                    reply.IsTeacherUp = reply.CheckUps;
                }
                return Rest(new { upsMap = new { upsNum = reply.Ups, upsFlag = reply.CheckUps } });
            });
            Map("POST", api + "addReport", call =>
            {
                shell.Reports.Add(call.Read<ShellReport>());
                return Rest(null);
            });
            Map("POST", "/api/v1/myCollection/addCollection", call =>
            {
                var q = FindQuestion(call.Read<ShellRequest>().QuestionId);
                if (q == null)
                {
                    return NotFound("question");
                }
                if (!shell.Collections.Contains(q.Uuid))
                {
                    shell.Collections.Add(q.Uuid);
                }
                return Rest(null);
            });
            Map("POST", "/api/v1/myCollection/getCollectionList", call =>
            {
                var content = shell.Collections.Select(FindQuestion).Where(q => q != null).Select(q => new
                {
                    questionId = q.Uuid,
                    replyQuantity = q.Replies.Count,
                    bookQuestion = new { q.BookName, q.ChapterName, questionCreateTime = q.CreateTime }
                }).ToList();
                return Rest(new { map = new { content } });
            });
        }
    }
}
