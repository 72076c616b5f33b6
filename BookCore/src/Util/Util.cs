/*
 * Static helpers for the book reader. They cover a fixed table of annotation icons keyed by type
 * name, opening a file with its default program, and building forward-slash paths for resource
 * files, resource config files and per-user FDF annotation files. They also derive a book id from
 * a file name and map virtual page numbers through a JSON file beside the book. Most path builders
 * check their arguments, log a warning and return an empty string on empty input. The wrappers
 * that take a book folder pass such an empty result through instead of joining it.
 */
using System.Collections.Generic;
using System;
using System.IO;

using System.Diagnostics;
using System.Windows;
using BookCore.Entity;
using BookCore.Properties;
using Newtonsoft.Json;

namespace BookCore.Util
{
    public class Util
    {

        static NLog.Logger logger = NLog.LogManager.GetLogger(typeof(Util).FullName);


        /// <summary>
        /// 生成内部批注的图片资源
        /// </summary>
        /// <returns></returns>
        public static List<AnnotBitmap> GetInnerAnnotBitmaps()
        {
            // A new list is built on each call. The three H5 types share one icon.
            return new List<AnnotBitmap>()
            {
                new AnnotBitmap("Audio",Resource.icon_audio_s1),
                new AnnotBitmap("H5_Answer",Resource.icon_h5_s1),
                new AnnotBitmap("H5_Example",Resource.icon_h5_s1),
                new AnnotBitmap("H5_Game",Resource.icon_h5_s1),
                new AnnotBitmap("HotArea",Resource.icon_hotarea_s1),
                new AnnotBitmap("Image",Resource.icon_picture_s1),
                new AnnotBitmap("Mark",Resource.icon_zhu_s1),
                new AnnotBitmap("Other",Resource.icon_other_s1),
                new AnnotBitmap("Pdf",Resource.icon_pdf_s1),
                new AnnotBitmap("Pics",Resource.icon_pics_s1),
                new AnnotBitmap("Ppt",Resource.icon_ppt_s1),
                new AnnotBitmap("Txt",Resource.icon_txt_s1),
                new AnnotBitmap("Video",Resource.icon_video_s1),
                new AnnotBitmap("Word",Resource.icon_word_s1)
            };
        }




        /// <summary>
        /// 用默认程序打开文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static int OpenByDefaultApp(string fileName)
        {
            // Return codes: 0 when the file was handed to Process.Start, 1 when it does not exist,
            // 2 on any exception. A null fileName also gives 2, because StartsWith throws.
            try
            {
                // Only the exact "file:///" prefix of a link is removed; a plain path stays as it is.
                if (fileName.StartsWith(@"file:///"))
                    fileName = fileName.Substring(@"file:///".Length);

                if (!File.Exists(fileName))
                {
                    logger.Warn("{0} does not exist", fileName);
                    return 1;
                }

                Process.Start(fileName);

                return 0;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return 2;
            }
        }

        /// <summary>
        /// 根据书籍目录以及用户名生成客户端信息资源文件路径
        /// </summary>
        /// <param name="bookFolder">书籍目录</param>
        /// <param name="platform">平台，为"product"时取产品资源，否则取客户端资源</param>
        /// <param name="user">用户名</param>
        /// <param name="fileName">资源名称</param>
        /// <returns></returns>
        public static string GetBookResFilePath(string bookFolder, string platform, string user, string fileName)
        {
            if (String.IsNullOrEmpty(bookFolder))
            {
                logger.Warn("the param bookFolder is empty");
                return "";
            }
            var subFilePath = GetSubResFilePath(platform, user, fileName);
            if (string.IsNullOrEmpty(subFilePath))
            {
                logger.Warn("return of GetSubResFilePath is empty");
                return "";
            }
            // Only the folder is joined here. Normalising the separators in fileName is left to
            // GetSubResFilePath.
            return bookFolder + "/" + subFilePath;
        }

        /// <summary>
        /// 根据书籍目录以及用户名生成客户端子资源文件路径
        /// </summary>
        /// <param name="platform">平台，为"product"时取产品资源，否则取客户端资源</param>
        /// <param name="user">用户名</param>
        /// <param name="fileName">文件名</param>
        /// <returns></returns>
        public static string GetSubResFilePath(string platform, string user, string fileName)
        {
            if (string.IsNullOrEmpty(platform))
            {
                logger.Warn("the param platform is empty");
                return "";
            }
            if (string.IsNullOrEmpty(user))
            {
                logger.Warn("the param user is empty");
                return "";
            }
            if (string.IsNullOrEmpty(fileName))
            {
                logger.Warn("the param fileName is empty");
                return "";
            }
            // The platform check is exact and case-sensitive, and any other value selects the
            // client branch. For example, fileName "\img\a.png" gives "resource/img/a.png" for
            // "product", or "client/u1/res/img/a.png" for user "u1".
            var path = "";
            if (platform == "product")
                path = "resource";
            else
                path = "client/" + user + "/res";
            // Backslashes are changed before the trim, so a leading or trailing separator of
            // either kind is removed. Doubled separators inside the name stay.
            return path + "/" + fileName.Replace('\\', '/').Trim('/');
        }

        /// <summary>
        /// 根据书籍目录以及用户名，生成客户端书籍资源配置文件路径
        /// </summary>
        /// <param name="bookFolder">书籍目录</param>
        /// <param name="platform">平台，为"product"时取产品资源，否则取客户端资源</param>
        /// <param name="user">用户名</param>
        /// <returns></returns>
        public static string GetBookResConfigFilePath(string bookFolder, string platform, string user)
        {
            if (String.IsNullOrEmpty(bookFolder))
            {
                logger.Warn("the param bookFolder is empty");
                return "";
            }
            var subFilePath = GetSubBookResConfigFilePath(platform, user);
            if (string.IsNullOrEmpty(subFilePath))
            {
                logger.Warn("the return of  GetSubBookResConfigFilePath is empty");
                return "";
            }
            return bookFolder + "/" + subFilePath;
        }

        /// <summary>
        /// 根据书籍目录以及用户名，生成客户端书籍资源配置子文件路径
        /// </summary>
        /// <param name="platform">平台，为"product"时取产品资源，否则取客户端资源</param>
        /// <param name="user">用户名</param>
        /// <returns></returns>
        public static string GetSubBookResConfigFilePath(string platform, string user)
        {
            if (string.IsNullOrEmpty(platform))
            {
                logger.Warn("the param platform is empty");
                return "";
            }
            if (string.IsNullOrEmpty(user))
            {
                logger.Warn("the param user is empty");
                return "";
            }

            // Unlike the resource paths, the product config sits directly in the book folder
            // rather than under "resource".
            if (platform == "product")
                return "productRes.json";
            else
                return "client/" + user + "/clientRes.json";

        }


        /// <summary>
        /// 通过书籍文件名称获取书籍的磁盘目录
        /// </summary>
        /// <param name="bookFile"></param>
        /// <returns></returns>
        public static string GetBookFolderByBookFile(string bookFile)
        {
            // The file must exist before anything is trimmed. The directory part is returned with
            // forward slashes. A path whose only slash is at position 0, such as "/x", gives an
            // empty string.
            if (!File.Exists(bookFile))
                return "";
            bookFile = bookFile.Trim().Replace("\\", "/");
            int last = bookFile.LastIndexOf('/');
            if (last > 0)
                return bookFile.Substring(0, last);
            return "";
        }
        /// <summary>
        /// 根据书籍名称获取bookid
        /// </summary>
        /// <param name="bookName"></param>
        /// <returns></returns>
        public static string GetBookIdByBookName(string bookName)
        {
            if (string.IsNullOrEmpty(bookName))
                return "";
            String bookId = "";
            String bookFileName = System.IO.Path.GetFileName(bookName);
            // Everything of the file name before its first dot is the id, so "math.v2.ebk" or
            // "d:/v1.2/math.v2.ebk" gives "math". A leading dot or no dot keeps the whole name.
            int i = bookFileName.IndexOf(".");
            if (i > 0)
            {
                bookId = bookFileName.Substring(0, i);
            }
            else
            {
                bookId = bookFileName;
            }
            return bookId;
        }
        /// <summary>
        /// 根据用户名和用户ID生成完整的批注文件路径
        /// eg: c:/ab/cd/client/username/userId.fdf
        /// </summary>
        /// <param name="bookFolder">书本所在的目录，比如:"c:/ab/cd/ef.ebk"的bookFolder为"c:/ab/cd"</param>
        /// <param name="username">用户名</param>
        /// <param name="userId">用户ID</param>
        /// <returns></returns>
        public static string GetFDFilePath(string bookFolder, string username, string userId)
        {
            if (string.IsNullOrEmpty(bookFolder))
            {
                logger.Warn("the param bookFolder is empty");
                return "";
            }
            if (string.IsNullOrEmpty(username))
            {
                logger.Warn("the param username is empty");
                return "";
            }
            if (string.IsNullOrEmpty(userId))
            {
                logger.Warn("the param userId is empty");
                return "";
            }

            return bookFolder + "/client/" + username + "/" + userId + ".fdf";
        }

        /// <summary>
        /// 根据用户名和用户ID生成批注文件子路径（这个子路径从client这个目录开始），可以与 bookFolder进行相加，得到完整的批注路径
        /// eg: client/username/userId.fdf
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="userId">用户ID</param>
        /// <returns></returns>
        public static string GetSubFDFilePath(string username, string userId)
        {
            // This method does no argument checks. Null or empty parts concatenate as empty, so
            // null inputs give "client//.fdf".
            return "client" + "/" + username + "/" + userId + ".fdf";
        }

        /// <summary>
        /// 通过书籍目录下的页码映射文件将虚拟页码转换为实际页码
        /// </summary>
        /// <param name="BookFilePath"></param>
        /// <param name="VirtualPageIndex"></param>
        /// <returns></returns>
        public static int TranformPage(string BookFilePath, int VirtualPageIndex)
        {
            // The map is bookPageMap.json in the book file's directory, keyed by the virtual page
            // number as a string. A missing file, invalid JSON or a missing key is caught and
            // returns 0. The caller cannot tell that apart from a real mapping to page 0.
            try
            {
                FileInfo fileInfo = new FileInfo(BookFilePath);
                string filename = fileInfo.DirectoryName + "\\bookPageMap.json";
                string PagesStr = File.ReadAllText(filename);
                Dictionary<string, int> PageMap = JsonConvert.DeserializeObject<Dictionary<string, int>>(PagesStr);
                int RealIndex = PageMap[VirtualPageIndex.ToString()];
                return RealIndex;
            }
            catch (Exception)
            {
                return 0;
            }
        }

    }
}
