/*
 * Exercises the shell's REST client and multipart form poster against StubServer, which reads its
 * questions and replies from the JSON file named by CALROVEL_SHELL_DATA. The constructor writes
 * that file for each test, and Dispose clears the variable and deletes the file, so every test
 * starts from the same two questions. Tests that start the server join the "Server" collection
 * because they bind the same configured port. When nothing is listening, a call must yield null
 * rather than throw.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using CalroVel.Utils;
using CalroVel.Utils.FormDataReq;
using Newtonsoft.Json;
using Stubs.Server;
using Xunit;
using ReplyList = CalroVel.Models.MyQuestionAndReply.GetMyReplyList;
using QuestionList = CalroVel.Models.MyQuestionAndReply.List;

namespace CalroVel.Tests
{
    /// <summary>
    /// The shell's REST calls (RestManager, FormData) against the stand-in server, at PepEndPoint.
    /// </summary>
    [Collection("Server")]
    public class ShellTests : IDisposable
    {
        /// <summary>
        /// A unique name for each instance, since xUnit builds a new class object per test, so one
        /// test's posted reply never shows up in another.
        /// </summary>
        private readonly string data = Path.Combine(Path.GetTempPath(), "calrovel-shell-" + Guid.NewGuid().ToString("N") + ".json");

        public ShellTests()
        {
            // One question of mine with two replies, and one of someone else.
            var me = new { RealName = "Me", UserType = 2 };
            var other = new { RealName = "Li", HeadPortrait = "http://127.0.0.1/h.png" };
            File.WriteAllText(data, JsonConvert.SerializeObject(new
            {
                User = me,
                Questions = new object[]
                {
                    new
                    {
                        Uuid = "q1", BookName = "Math", ChapterName = "Ch1", QuestionContent = "why?", CreateTime = "2020-03-01 10:00:00", Mine = true, TerminalUser = me,
                        Replies = new object[]
                        {
                            new { ReplyId = "r1", ReplyContent = "old", CreateTime = "2020-03-02 10:00:00", TerminalUser = other, Ups = 5, RestReply = new[] { new { TerminalUser = me, ReplyContent = "thanks" } } },
                            new { ReplyId = "r2", ReplyContent = "new", CreateTime = "2020-03-03 10:00:00", TerminalUser = other, Ups = 1, RestReply = new object[0] }
                        }
                    },
                    new { Uuid = "q2", BookName = "Art", CreateTime = "2020-03-01 10:00:00", Mine = false, TerminalUser = other }
                }
            }));
            // Points the server at the file written above; Dispose sets the variable back to null
            // so no later test reads a deleted file.
            Environment.SetEnvironmentVariable("CALROVEL_SHELL_DATA", data);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CALROVEL_SHELL_DATA", null);
            File.Delete(data);
        }

        /// <summary>
        /// Asks for the first page of up to ten replies to q1, with flag choosing the order; tests
        /// call it again after a post to see the new reply.
        /// </summary>
        private static ReplyList.Response Replies(string flag)
        {
            var req = new ReplyList.Request { Uuid = "q1", Page = 0, Size = 10, Flag = flag };
            // The same helper runs with no server in ACallThatFailsReturnsNull, where the whole
            // result is null.
            return RestManager.CallRest<ReplyList.Request, ReplyList.Response>(req, req.RespType);
        }

        [Fact]
        public void ACallThatSucceedsFillsItsResponse()
        {
            using (new StubServer(ServerCollection.Port))
            {
                var req = new QuestionList.Request { QuestionType = "1" };
                var list = RestManager.CallRest<QuestionList.Request, QuestionList.Response>(req, req.RespType);
                Assert.Equal(200, list.Code);
                // Single() also asserts that the listing for type "1" holds only q1; q2 belongs to
                // someone else (Mine = false) and is left out.
                var question = list.Body.Page.Content.Single().BookQuestionImg;
                Assert.Equal("q1", question.Uuid);
                // Counts q1's two direct replies; the nested "thanks" under r1 is not counted.
                Assert.Equal(2, question.ReplyOneNum);
                Assert.Equal("Me", question.TerminalUser.RealName);

                // Flag "1" orders by upvotes, none by time (newest first).
                var byUps = Replies("1");
                Assert.Equal(2, byUps.Body.ReplyList.TotalElements);
                // r1 has 5 upvotes and r2 has 1, so ordering by upvotes puts r1 first even though
                // r2 is newer.
                Assert.Equal(new[] { "r1", "r2" }, byUps.Body.ReplyList.Content.Select(o => o.UserCheck.ReplyId));
                Assert.Equal(5, byUps.Body.ReplyList.Content[0].BookQuestionImg.Ups);
                Assert.Equal("Li", byUps.Body.ReplyList.Content[0].BookQuestionImg.TerminalUser.RealName);
                Assert.Equal("thanks", byUps.Body.ReplyList.Content[0].RestReply.Single().ReplyContent);
                // With no flag the order is by time, so r2 (created on the 3rd) comes before r1
                // (created on the 2nd).
                Assert.Equal(new[] { "r2", "r1" }, Replies(null).Body.ReplyList.Content.Select(o => o.UserCheck.ReplyId));
            }
        }

        [Fact]
        public void AnAnswerWithPicturesPostedAsAFormJoinsTheReplies()
        {
            // A unique temp name; the test later checks that the returned picture URL ends with
            // this file name.
            string picture = Path.Combine(Path.GetTempPath(), "calrovel-shell-" + Guid.NewGuid().ToString("N") + ".png");
            // Not UTF-8 text: the picture must come back byte for byte.
            byte[] bytes = { 137, 80, 78, 71, 13, 10, 26, 10, 0, 255 };
            File.WriteAllBytes(picture, bytes);
            try
            {
                using (new StubServer(ServerCollection.Port))
                {
                    FormData form = new FormData();
                    form.Add("questionId", "q1");
                    form.Add("replyContent", "答案");
                    form.AddFile("files", picture);
                    // Posts straight to the host in RestManager's configuration, so the form and
                    // the later REST calls reach the same server.
                    var resp = form.PostForm(RestManager.ApplicationConfig.Host + "/api/v1/myQuestionAndReply/newAddQuestionReply", null, null, null, 20000);
                    Assert.Equal(200, resp.Code);

                    var replies = Replies(null).Body.ReplyList;
                    // The two seeded replies plus the one just posted.
                    Assert.Equal(3, replies.TotalElements);
                    // The posted reply is the newest, so with no flag it sits at index 0.
                    Assert.Equal("答案", replies.Content[0].BookQuestionImg.ReplyContent);
                    string url = replies.Content[0].ImgPath.Single();
                    Assert.EndsWith("/" + Path.GetFileName(picture), url);
                    // Downloading the returned URL must give back exactly the bytes written, which
                    // shows the file went through the form as binary.
                    Assert.Equal(bytes, new WebClient().DownloadData(url));
                }
            }
            finally
            {
                File.Delete(picture);
            }
        }

        [Fact]
        public void ACallThatFailsReturnsNull()
        {
            // No server is listening.
            Assert.Null(Replies(null));
            // The form post fails the same way as the REST call: no exception, only a null
            // response.
            FormData form = new FormData();
            form.Add("questionId", "q1");
            Assert.Null(form.PostForm(RestManager.ApplicationConfig.Host + "/api/v1/myQuestionAndReply/newAddQuestionReply", null, null, null, 20000));
        }
    }
}
