/*
 * Drives TrackService, which stores online, book and resource records in DBEngine's track table
 * and moves each one from Waiting to Closed to Uploaded as it is started, ended and sent. Each
 * test creates a fresh database and ini file and calls inInitialize before acting, and Dispose
 * ends the service. Uploads finish in the background, so tests poll with WaitFor. The "Server"
 * collection runs these tests one at a time because they share a port and the static DBEngine. The
 * last class checks the book share API against StubServer.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using CalroVel.DataTrack;
using CalroVel.Entity.DataTrack;
using Newtonsoft.Json.Linq;
using PelbeLixContext;
using Stubs.Server;
using Util;
using Util.DB;
using Util.Http;
using Util.Http.Entity.BookShare;
using Xunit;

namespace CalroVel.Tests
{
    /// <summary>
    /// Tests that start the stand-in server on the configured port or re-open DBEngine run alone.
    /// </summary>
    [CollectionDefinition("Server", DisableParallelization = true)]
    public class ServerCollection
    {
        /// <summary>
        /// Takes the port from the ServerHost app setting, so StubServer listens where the
        /// configured addresses point; a missing or relative setting makes the Uri constructor
        /// throw.
        /// </summary>
        public static int Port { get { return new Uri(ConfigurationManager.AppSettings["ServerHost"]).Port; } }
    }

    [Collection("Server")]
    public class TrackTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "calrovel-track-" + Guid.NewGuid().ToString("N"));
        private readonly string ini;
        /// <summary>
        /// Record IDs begin with a yyyyMMdd date, so IDs built from Today are under a day old,
        /// while IDs dated 20200101 are old enough to upload.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyyyMMdd");

        public TrackTests()
        {
            // A fresh database and ini file per test, set up as the program does after login.
            Directory.CreateDirectory(dir);
            // DBEngine is static, so Init here replaces the database behind every DAO call the
            // service and the test make.
            DBEngine.Init(Path.Combine(dir, "data.db"));
            ini = Path.Combine(dir, "track.ini");
            // Must come after Init, because the service reads and writes its records through
            // DBEngine; "u1" becomes the userId in each record.
            TrackService.SingleTon.inInitialize(ini, "u1");
        }

        public void Dispose()
        {
            TrackService.SingleTon.Dispose();
        }

        private static TrackBase Track(string id)
        {
            // Single() fails the test when the ID has no row or has several.
            return DBEngine.dataTrackDao.GetTrackDataByID(id).Single();
        }

        private static void WaitFor(Func<bool> done)
        {
            // Polls up to 200 times at 50 ms each, about 10 seconds, then checks once more so that
            // a timeout fails with the condition still false.
            for (int i = 0; i < 200 && !done(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(done());
        }

        [Fact]
        public void AnOldClosedBookRecordReachesTheServerAndBecomesUploaded()
        {
            using (new StubServer(ServerCollection.Port))
            {
                var track = TrackService.SingleTon;
                // Starting a record stores it under the given ID as Waiting, and ending it turns
                // it Closed.
                track.TrackDataStart(new RecOpenBook { BookId = "b1", BookOpenWay = "1" }, "20200101-1");
                Assert.Equal("Waiting", Track("20200101-1").trackStatus);
                track.TrackDataEnd<RecOpenBook>("20200101-1");
                // Not yet a day old: it stays.
                track.TrackDataStart(new RecOpenBook { BookId = "b2" }, Today + "-2");
                track.TrackDataEnd<RecOpenBook>(Today + "-2");

                track.UploadTracedData();

                // Only the record dated 20200101 is old enough to be sent; it turns Uploaded once
                // the server accepts it.
                WaitFor(() => Track("20200101-1").trackStatus == "Uploaded");
                Assert.Equal("Closed", Track(Today + "-2").trackStatus);
                // The stub answers a GET on the book track address with what it received, under
                // "data"; Single() shows that today's record was not sent.
                JArray received = (JArray)JObject.Parse(new WebClient().DownloadString(BusinessUrl.TrackOpenBookUrl))["data"];
                JToken record = received.Single();
                Assert.Equal("b1", (string)record["bookId"]);
                Assert.Equal("u1", (string)record["userId"]);
                // BookOpenWay reaches the server under the name usingWay.
                Assert.Equal("1", (string)record["usingWay"]);
                Assert.NotNull((string)record["closeTime"]);
            }
        }

        [Fact]
        public void ClosingABookClosesTheResourceRecordsStillWaiting()
        {
            var track = TrackService.SingleTon;
            track.TrackDataStart(new RecOnline(), Today + "-online");
            track.TrackDataStart(new RecOpenRes { BookId = "b1", ResourceId = "r1" }, Today + "-res");
            track.TrackDataStart(new RecOpenBook { BookId = "b1" }, Today + "-book");

            // Ending the book also ends the resource record that is still Waiting, stamping
            // closeTime into its data and keeping its other fields; the online record stays
            // Waiting.
            track.TrackDataEnd<RecOpenBook>(Today + "-book");

            Assert.Equal("Closed", Track(Today + "-book").trackStatus);
            TrackBase res = Track(Today + "-res");
            Assert.Equal("Closed", res.trackStatus);
            Assert.NotNull((string)JObject.Parse(res.trackData)["closeTime"]);
            Assert.Equal("r1", (string)JObject.Parse(res.trackData)["resourceId"]);
            Assert.Equal("Waiting", Track(Today + "-online").trackStatus);
        }

        [Fact]
        public void ARestartClosesWaitingRecordsWithTheSavedLastTrackTime()
        {
            TrackService.SingleTon.TrackDataStart(new RecOnline(), Today + "-online");
            Thread.Sleep(300); // past the first heartbeat of this run
            // Overwrites the saved time after the service's own heartbeat has written it, so the
            // restart reads this value.
            FileHelper.IniWriteValue("Track", "LastTackTime", "1577836800", ini);

            // Initialising again while a record is still Waiting closes it, with the saved
            // LastTackTime as its logoutTime.
            TrackService.SingleTon.inInitialize(ini, "u1");

            TrackBase online = Track(Today + "-online");
            Assert.Equal("Closed", online.trackStatus);
            Assert.Equal("1577836800", (string)JObject.Parse(online.trackData)["logoutTime"]);
            Assert.Equal("u1", (string)JObject.Parse(online.trackData)["userId"]);
        }

        [Fact]
        public void AnUploadThatFailsLeavesTheRecordsClosed()
        {
            var track = TrackService.SingleTon;
            track.TrackDataStart(new RecOnline(), "20200101-online");
            track.TrackDataEnd<RecOnline>("20200101-online");
            string errMsg = null;
            // A row inserted directly as Uploaded; its removal is the sign that the upload has
            // started.
            DBEngine.dataTrackDao.Insert(new TrackBase { trackID = "20200101-old", trackType = "OnlineTime", trackStatus = "Uploaded", trackData = "{}" }, ref errMsg);

            // No server listens; the upload purges the Uploaded records first, then fails.
            track.UploadTracedData();

            // Once the old row is gone the purge has run; the extra second lets the failed post
            // finish before the test checks that the Closed record is unchanged.
            WaitFor(() => DBEngine.dataTrackDao.GetTrackDataByID("20200101-old").Count == 0);
            Thread.Sleep(1000);
            Assert.Equal("Closed", Track("20200101-online").trackStatus);
        }
    }

    /// <summary>
    /// Joins the server collection because it starts StubServer on the same configured port.
    /// </summary>
    [Collection("Server")]
    public class TrackBookShareTests
    {
        // The aj stand-in reads aj.ak.M (delete) and aj.ak.m (sync list) from one appSettings key,
        // whose names ignore case; unskip once it tells them apart.
        [Fact]
        public void SyncedResourcesListBackAndTheSharedBookCanBeCleaned()
        {
            using (new StubServer(ServerCollection.Port))
            {
                BookShareApi api = HttpEngine.BookShareApi;
                long modified;
                string errMsg;
                var items = new List<BookAsyncItem>
                {
                    new BookAsyncItem("b1", 0, "", "a1", null, ".png", 0, "u1", null),
                    new BookAsyncItem("b1", 0, "", null, null, ".json------1", 1, "u1", null),
                };
                // Adds two items for book b1, resource a1 and a type 1 item; modified receives the
                // change stamp that the next call resends.
                Assert.True(api.AddAsync(items, out modified, out errMsg));
                // Resending a1 with that stamp and a status of 1 shows up below as a removal: the
                // listed item has Status 1 and a Modified equal to removedAt.
                Assert.True(api.AddAsync(new List<BookAsyncItem> { new BookAsyncItem("b1", modified, "", "a1", 1, null, 0, "u1", null) }, out long removedAt, out errMsg));

                List<BookAsyncItem> found;
                Assert.True(api.ListAsync(new BookAsyncFindParam { UserId = "u1", BookId = "b1", Modified = 0 }, out found, out errMsg));
                Assert.Equal(2, found.Count);
                // The type 1 item is listed under a path built from the user and book IDs.
                Assert.Equal("user-file/u1/b1/clientRes.json", found.Single(o => o.Type == 1).Path);
                BookAsyncItem removed = found.Single(o => o.Type == 0);
                Assert.Equal(1, removed.Status);
                Assert.Equal(removedAt, removed.Modified);
                // Listing from removedAt onward returns nothing, so only changes after the given
                // stamp come back.
                Assert.True(api.ListAsync(new BookAsyncFindParam { UserId = "u1", BookId = "b1", Modified = removedAt }, out found, out errMsg));
                Assert.Empty(found);

                List<ShareCleanItem> shared = null;
                string msg = null;
                // The shared book can be cleaned; after Delete it is no longer listed, and a
                // second Delete of b1 returns false.
                Assert.True(api.ListClean(ref shared, ref msg));
                Assert.Equal("b1", shared.Single().BookId);
                Assert.True(api.Delete("b1"));
                Assert.True(api.ListClean(ref shared, ref msg));
                Assert.Empty(shared);
                Assert.False(api.Delete("b1"));
            }
        }
    }
}
