/*
 * Sends files through object storage with BookDownloadEngine: local files are uploaded under a
 * per-test key prefix in the application bucket, then downloaded into another folder and compared
 * byte for byte. A batch reports a single completion state through DownloadUploadCompleted:
 * BookCompleted on success, Exception when any file or object is missing. Each test works in its
 * own temp folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Util.Download;
using Util.Download.Entity;
using Xunit;

namespace CalroVel.Tests
{
    public class TransferTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "transfertests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A fresh GUID in the key keeps each run's objects apart, so a download can only find what
        /// this test uploaded.
        /// </summary>
        private readonly string keyPrefix = "user-file/" + Guid.NewGuid().ToString("N") + "/book1/";

        public TransferTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private BookObject Object(string name, string file)
        {
            return new BookObject
            {
                ObsInfo = new ObsInfo { BucketName = ObsConstant.ApplicationBucketName, ObjectKey = keyPrefix + name, DownloadUploadFile = file }
            };
        }

        /// <summary>
        /// Subscribes before Start so the completion event cannot be missed, then blocks on the
        /// returned task; the list gathers every state reported.
        /// </summary>
        private static List<DownloadUploadCompleteState> Run(BookObjectDownloadUpload ud)
        {
            var states = new List<DownloadUploadCompleteState>();
            ud.DownloadUploadCompleted += (s, e) => states.Add(e.State);
            ud.Start().Wait();
            return states;
        }

        [Fact]
        public void UploadedObjectsDownloadIntoAnotherFolderWithTheSameBytes()
        {
            byte[] json = System.Text.Encoding.UTF8.GetBytes("{\"res\":[]}");
            // A file much larger than the JSON with a varying pattern; the cast keeps the low 8
            // bits, so i = 40 gives 280 and then 24.
            byte[] big = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "clientRes.json"), json);
            File.WriteAllBytes(Path.Combine(dir, "u1.fdf"), big);

            var up = BookDownloadEngine.CreateBookObjectUploadWithoutProgressReport("res_upload", new List<BookObject>
            {
                Object("clientRes.json", Path.Combine(dir, "clientRes.json")),
                Object("u1.fdf", Path.Combine(dir, "u1.fdf")),
            });
            Assert.Equal(DownloadUploadCompleteState.BookCompleted, Assert.Single(Run(up)));

            string local = Directory.CreateDirectory(Path.Combine(dir, "local")).FullName;
            // The local names differ from the object keys, which shows that the download writes to
            // DownloadUploadFile rather than to a name taken from the key.
            var down = BookDownloadEngine.CreateBookObjectDownloadWithoutProgressReport("res_download", new List<BookObject>
            {
                Object("clientRes.json", Path.Combine(local, "a.json")),
                Object("u1.fdf", Path.Combine(local, "b.fdf")),
            });
            Assert.Equal(DownloadUploadCompleteState.BookCompleted, Assert.Single(Run(down)));
            Assert.Equal(json, File.ReadAllBytes(Path.Combine(local, "a.json")));
            Assert.Equal(big, File.ReadAllBytes(Path.Combine(local, "b.fdf")));
        }

        [Fact]
        public void AMissingFileOrObjectEndsInOneException()
        {
            File.WriteAllText(Path.Combine(dir, "a.json"), "{}");
            var up = BookDownloadEngine.CreateBookObjectUploadWithoutProgressReport("res_upload", new List<BookObject>
            {
                Object("a.json", Path.Combine(dir, "a.json")),
                Object("gone.png", Path.Combine(dir, "gone.png")),
            });
            // One missing local file fails the whole upload with a single Exception state, even
            // though a.json exists.
            Assert.Equal(DownloadUploadCompleteState.Exception, Assert.Single(Run(up)));

            var down = BookDownloadEngine.CreateBookObjectDownloadWithoutProgressReport("res_download", new List<BookObject>
            {
                Object("gone.png", Path.Combine(dir, "gone2.png")),
            });
            // gone.png was never uploaded, so downloading it also ends in Exception.
            Assert.Equal(DownloadUploadCompleteState.Exception, Assert.Single(Run(down)));
        }
    }
}
