/*
 * Checks how BookReaderApi finds and drops resources marked with platform "product" in the
 * clientRes.json files of several books. The test builds book folders under a unique temp root,
 * lists the product resources per book id, removes them, and reads the user's file back. The
 * collection definition keeps this class from running alongside other collections, because
 * AnnotInfoUtil is shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BookCore.Entity;
using BookReader.WPF;
using Newtonsoft.Json;
using Xunit;

namespace CalroVel.Tests
{
    /// <summary>
    /// Run apart from the other classes: AnnotInfoUtil is one instance per process.
    /// </summary>
    [CollectionDefinition("BookReader", DisableParallelization = true)]
    public class BookReaderCollection
    {
    }

    /// <summary>
    /// The shell's clean-up of shared resources through BookReaderApi, over book folders made here.
    /// </summary>
    [Collection("BookReader")]
    public class BookReaderTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "bookreader-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Removes every book folder made under this instance's root.
            Directory.Delete(root, true);
        }

        /// <summary>
        /// A book file in its own folder, with the user's clientRes.json holding the given resources.
        /// </summary>
        private string MakeBook(string folderName, string fileName, string user, params AnnotInfo[] res)
        {
            string folder = Path.Combine(root, folderName);
            Directory.CreateDirectory(Path.Combine(folder, "client", user));
            string book = Path.Combine(folder, fileName);
            // The book is an empty file. The assertions below depend only on its name and on the
            // clientRes.json beside it.
            File.WriteAllText(book, "");
            File.WriteAllText(Path.Combine(folder, "client", user, "clientRes.json"), JsonConvert.SerializeObject(res));
            return book;
        }

        private static AnnotInfo Res(string id, string platform)
        {
            return new AnnotInfo { Id = id, Name = id + ".png", Type = "Image", Platform = platform, PageIndex = 1 };
        }

        [Fact]
        public void ListResFromOtherOne_KeysByBookId_AndRemoveRes_DropsThemFromTheUsersFile()
        {
            // The file name bk01.v2.pdf gives the key bk01, the text before its first dot.
            string book1 = MakeBook("b1", "bk01.v2.pdf", "u1", Res("mine", "pc"), Res("shared1", "product"), Res("shared2", "product"));
            string book2 = MakeBook("b2", "bk02.pdf", "u1", Res("mine2", "pc"));
            // b3 is never created, so this path points at nothing.
            string missing = Path.Combine(root, "b3", "bk03.pdf");

            Dictionary<string, List<string>> res = BookReaderApi.ListResFromOtherOne("u1", new List<string> { book1, book2, missing });

            // Only bk01 is listed: book2 has only a pc resource, and the path that does not exist
            // adds no key.
            Assert.Equal(new[] { "bk01" }, res.Keys.ToArray());
            // The pc resource "mine" is left out; the product ones come in file order.
            Assert.Equal(new[] { "shared1", "shared2" }, res["bk01"].ToArray());

            BookReaderApi.RemoveRes("u1", book1, res["bk01"]);

            var left = JsonConvert.DeserializeObject<List<AnnotInfo>>(File.ReadAllText(Path.Combine(root, "b1", "client", "u1", "clientRes.json")));
            Assert.Equal(new[] { "mine" }, left.Select(ai => ai.Id).ToArray());
            // Once they are removed, listing the same book gives an empty dictionary.
            Assert.Empty(BookReaderApi.ListResFromOtherOne("u1", new List<string> { book1 }));
        }
    }
}
