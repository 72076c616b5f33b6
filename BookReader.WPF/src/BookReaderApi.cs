using BookCore.Util;
using BookReader.WPF.Entity;
using System.Collections.Generic;
using System.Linq;

namespace BookReader.WPF
{
    /// <summary>
    /// The reader's resource store, for the shell: resources other users shared into a user's
    /// copy of a book (client/&lt;user&gt;/clientRes.json beside the book file).
    /// </summary>
    public class BookReaderApi
    {
        /// <summary>
        /// The reader keeps its own resources under this platform.
        /// </summary>
        private const string PLATFORM = "pc";

        /// <summary>
        /// Ids of the resources from others, per book. The key is the book id (the file name up to
        /// its first dot, as BookInfo.Id); books without such resources are left out.
        /// </summary>
        public static Dictionary<string, List<string>> ListResFromOtherOne(string userName, List<string> bookFullNames)
        {
            var result = new Dictionary<string, List<string>>();
            foreach (string bookFullName in bookFullNames)
            {
                string bookFolder = BookCore.Util.Util.GetBookFolderByBookFile(bookFullName);
                if (bookFolder == "")
                {
                    continue;
                }
                AnnotInfoUtil.Instance.Load(bookFolder, PLATFORM, userName);
                List<string> resIds = AnnotInfoUtil.Instance.ListAnnotInfosFromOhterOne().Select(ai => ai.Id).ToList();
                if (resIds.Count > 0)
                {
                    result[new BookInfo() { FullName = bookFullName }.Id] = resIds;
                }
            }
            return result;
        }

        /// <summary>
        /// Removes the resources from the user's copy of the book.
        /// </summary>
        public static void RemoveRes(string user, string bookFullName, List<string> resIds)
        {
            string bookFolder = BookCore.Util.Util.GetBookFolderByBookFile(bookFullName);
            if (bookFolder == "" || resIds == null)
            {
                return;
            }
            AnnotInfoUtil.Instance.Load(bookFolder, PLATFORM, user);
            AnnotInfoUtil.Instance.RemoveAnnotInfos(resIds.ToArray());
        }
    }
}
