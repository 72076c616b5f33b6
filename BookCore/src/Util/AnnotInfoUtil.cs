/*
 * Keeps one in-memory list of annotation records for the loaded book and user and rewrites it to a
 * JSON file after every change. A second JSON record tracks which annotations were added, updated
 * or removed, so pending changes can be read back and cleared later. Load must run first: it sets
 * the three file paths, reads the change record and then the annotation list, and every later read
 * or write uses that shared state. Add, update and remove each rewrite the whole annotation file
 * and then record ids or names in the change record, which is also rewritten. Read and write
 * failures are logged rather than thrown.
 */
using BookCore.Entity;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BookCore.Util
{
    /// <summary>
    /// 批注信息
    /// </summary>
    public class AnnotInfoUtil
    {
        private static Logger logger = LogManager.GetLogger("BookCore.Util.AnnotInfoUtil");
        /// <summary>
        /// Created lazily by Instance, then shared by every caller, so the fields below always
        /// describe whichever book and user were passed to Load last.
        /// </summary>
        private static AnnotInfoUtil instance = null;

        /// <summary>
        /// 批注信息列表
        /// </summary>
        private List<AnnotInfo> annotInfos = new List<AnnotInfo>();
        /// <summary>
        /// 批注文件
        /// </summary>
        private string resFile = "";

        /// <summary>
        /// pageIndex文件
        /// </summary>
        private string pageIndexFile = "";
        /// <summary>
        /// 标记文件
        /// </summary>
        private string modifiedFile = "";
        /// <summary>
        /// Pending-change record with AddIds, RemovedIds and a Modified value, read from and
        /// written to modifiedFile.
        /// </summary>
        private AnnotModifyInfo annotModifyInfo = new AnnotModifyInfo();

        private AnnotInfoUtil() 
        { 
        }

        public static AnnotInfoUtil Instance
        {
            get 
            {
                // The first access creates the object; switching books needs another Load call,
                // which replaces the paths and lists.
                if (instance == null)
                {
                    instance = new AnnotInfoUtil();
                }
                    return instance; 
            }
        }

        /// <summary>
        /// 加载书籍批注信息
        /// </summary>
        /// <param name="bookFolder">书籍目录</param>
        public void Load(string bookFolder,string platform,string user)
        {
            // Clearing matters when the new book has no annotation file: the early return below
            // would otherwise leave the previous book's annotations in the list.
            annotInfos.Clear();
            resFile = Util.GetBookResConfigFilePath(bookFolder, platform, user);
            // The page index and change record live under bookFolder/client/user, one pair per
            // user.
            pageIndexFile = bookFolder + "/client/" + user + "/pageIndex.json";
            modifiedFile = bookFolder + "/client/" + user + "/modified.json";
            // The change record is read before the existence check, so it is loaded even when the
            // book has no annotation file yet.
            LoadAnnotModifyInfo();
            if (!File.Exists(resFile))
            {
                logger.Info(resFile + " does not exist");
                return;
            }
            try
            {
                String data = File.ReadAllText(resFile);
                // An empty file is treated as an empty list instead of being handed to the
                // deserializer.
                if (String.IsNullOrEmpty(data))
                {
                    logger.Warn("content of " + resFile + " is empty");
                    annotInfos = new List<AnnotInfo>();
                    return;
                }
                annotInfos = JsonConvert.DeserializeObject<List<AnnotInfo>>(data);
            }
            catch (Exception e)
            {
                logger.Error(e);
                // A read or parse failure leaves an empty list, and the next save writes that
                // empty list over the file.
                annotInfos = new List<AnnotInfo>();
            }
            
        }
        /// <summary>
        /// 获取书籍批注信息列表
        /// </summary>
        /// <returns></returns>
        public List<AnnotInfo> GetBookAnnotInfos()
        {
            return annotInfos;
        }
        /// <summary>
        /// 获取指定pageIndex的批注信息列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public List<AnnotInfo> GetAnnotInfosByBookPageIndex(int pageIndex)
        {
            // Returns a new list, but it holds the same objects as the stored list, so editing an
            // item edits the stored annotation.
            List<AnnotInfo> annotInfos = new List<AnnotInfo>();
            foreach (AnnotInfo ai in this.annotInfos)
            {
                if (ai.PageIndex == pageIndex)
                {
                    annotInfos.Add(ai);
                }
            }
            return annotInfos;
        }
        /// <summary>
        /// 增加批注信息
        /// </summary>
        /// <param name="ai"></param>
        public void AddAnnotInfo(AnnotInfo ai)
        {
            // If an annotation is added again, its name is first taken out of the removed names
            // (see RemoveAnnotInfos) so it is not reported as both removed and added.
            String removedName = Path.GetFileNameWithoutExtension(ai.Name);
            if (annotModifyInfo.RemovedIds.Contains(removedName))
            {
                annotModifyInfo.RemovedIds.Remove(removedName);
            }
            // An id already present leaves the list and both files untouched; only the in-memory
            // removed-name step above has taken effect.
            if (Exist(ai.Id))
            {
                return;
            }
            annotInfos.Add(ai);
            SaveToFile();
            // The new id goes into AddIds, and the change record is saved.
            SaveAnnotModifiedByAddOrRemove(new String[] { ai.Id }, true);
        }
        /// <summary>
        /// 根据id删除批注信息
        /// </summary>
        /// <param name="id"></param>
        public void RemoveAnnotInfo(String id)
        {
            RemoveAnnotInfos(new String[] { id });
        }

        public void RemoveAnnotInfos(String[] ids)
        {
            // Null or empty input returns before either file is written.
            if (ids == null || ids.Length == 0)
            {
                return;
            }
            List<String> removedAnnotNames = new List<string>();
            foreach (String id in ids)
            {
                AnnotInfo ai = GetAnnotInfo(id);
                if (ai == null)
                {
                    logger.Warn("the id " + id + " does not exist");
                    continue;
                }
                // Removals are recorded by the annotation's file name without directory or
                // extension, not by Id; a Name of "a1.json" is recorded as "a1".
                removedAnnotNames.Add(Path.GetFileNameWithoutExtension(ai.Name));
                annotInfos.Remove(ai);
            }            
            // Unknown ids are skipped with a warning. The annotation file is rewritten even if
            // nothing matched, while an empty name list makes the change-record call return
            // without writing.
            SaveToFile();
            SaveAnnotModifiedByAddOrRemove(removedAnnotNames.ToArray(), false);
        }
        /// <summary>
        /// 更新批注信息
        /// </summary>
        /// <param name="ai"></param>
        public void UpdateAnnotInfo(AnnotInfo ai)
        {
            // Fields are copied into the stored object rather than swapping objects, so references
            // handed out earlier see the new values; IsMine is not copied and keeps its old value.
            AnnotInfo existing = GetAnnotInfo(ai.Id);
            if (existing == null)
            {
                logger.Warn("the id " + ai.Id + " does not exist");
                return;
            }
            existing.BookId = ai.BookId;
            existing.ChapterId = ai.ChapterId;
            existing.Id = ai.Id;
            existing.Name = ai.Name;
            existing.PageIndex = ai.PageIndex;
            existing.Platform = ai.Platform;
            existing.Size = ai.Size;
            existing.Text = ai.Text;
            existing.Type = ai.Type;
            existing.X = ai.X;
            existing.Y = ai.Y;
            SaveToFile();
            // Updates are recorded in AddIds just like additions.
            SaveAnnotModifiedByAddOrRemove(new String[] { ai.Id }, true);
        }
        /// <summary>
        /// 根据id获取批注信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public AnnotInfo GetAnnotInfo(String id)
        {
            AnnotInfo ai = null;
            // Linear search that stops at the first matching Id and returns null when there is
            // none.
            foreach (AnnotInfo i in annotInfos)
            {
                if (i.Id == id)
                {
                    ai = i;
                    break;
                }
            }
            return ai;
        }
        /// <summary>
        /// 根据章节id获取书籍批注信息列表
        /// </summary>
        /// <param name="chapterId"></param>
        /// <returns></returns>
        public List<AnnotInfo> GetAnnotInfosByChapterId(String chapterId)
        {
            var list = new List<AnnotInfo>();
            // A null or empty chapter id returns an empty list at once, so annotations that have
            // no chapter id are never returned here.
            if (String.IsNullOrEmpty(chapterId))
                return list;
            foreach (AnnotInfo ai in this.annotInfos)
            {
                if (ai.ChapterId == chapterId)
                {
                    list.Add(ai);
                }
            }
            return list;
        }
        /// <summary>
        /// 获取其他批注列表
        /// </summary>
        /// <returns></returns>
        public List<AnnotInfo> ListAnnotInfosFromOhterOne()
        {
            var list = new List<AnnotInfo>();
            foreach (AnnotInfo ai in this.annotInfos)
            {               
                // Collects the annotations whose IsMine flag is false.
                if (!ai.IsMine)
                {
                    list.Add(ai);
                }
            }
            return list;
        }

        public bool Exist(String id)
        {
            return GetAnnotInfo(id) != null;
        }

        #region 文件操作

        /// <summary>
        /// 保存批注列表到文件
        /// </summary>
        private void SaveToFile()
        {
            try
            {
                // The whole list is serialized on every change. A failed write is only logged, so
                // memory and disk can then differ.
                String result = JsonConvert.SerializeObject(annotInfos);
                File.WriteAllText(resFile, result);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 保存当前pageIndex
        /// </summary>
        /// <param name="pageIndex"></param>
        public void SavePageIndex(int pageIndex)
        {
            // Negative indexes are ignored, and the file keeps its previous value.
            if (pageIndex < 0)
                return;
            try
            {
                File.WriteAllText(pageIndexFile, pageIndex.ToString());
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 获取当前pageIndex 无法获取时返回0
        /// </summary>
        /// <returns></returns>
        public int GetPageIndex()
        {
            try
            {
                // A missing file, non-numeric content, or an empty path before Load all end in the
                // catch block and give 0.
                return Convert.ToInt32(File.ReadAllText(pageIndexFile));
            }
            catch (Exception e)
            {
                logger.Error(e);
                return 0;
            }
        }

        #endregion

        #region 批注修改标记

        private void LoadAnnotModifyInfo()
        {
            try
            {
                String result = File.ReadAllText(modifiedFile);
                // A file holding JSON null also yields a fresh record instead of null.
                annotModifyInfo = JsonConvert.DeserializeObject<AnnotModifyInfo>(result) ?? new AnnotModifyInfo();
            }
            catch (IOException e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
            {
                // A missing flags file or user folder starts a fresh record. Other errors only log
                // and keep whatever record was already in memory.
                logger.Info("当前书籍无Annot修改信息");                
                annotModifyInfo = new AnnotModifyInfo();
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// Appends each id at most once, keeping first-insertion order. The added flag selects
        /// AddIds, otherwise RemovedIds, and the record is saved whenever ids is non-empty.
        /// </summary>
        public void SaveAnnotModifiedByAddOrRemove(String[] ids, Boolean added)
        {
            if (ids == null || ids.Length == 0)
            {
                return;
            }
            if (added)
            {
                foreach (String id in ids)
                {
                    if (!annotModifyInfo.AddIds.Contains(id))
                    {
                        annotModifyInfo.AddIds.Add(id);
                    }                    
                }
            }
            else
            {
                foreach (String id in ids)
                {
                    if (!annotModifyInfo.RemovedIds.Contains(id))
                    {
                        annotModifyInfo.RemovedIds.Add(id);
                    }
                }
            }
            SaveAnnotModifyInfo();
        }

        public AnnotModifyInfo GetAnnotModifyInfo()
        {
            // Returns a copy so callers cannot change the stored lists. AnnotInfos is filled only
            // for added ids that still exist, using the live objects.
            AnnotModifyInfo info = new AnnotModifyInfo();
            info.Modified = annotModifyInfo.Modified;
            info.RemovedIds.AddRange(annotModifyInfo.RemovedIds.ToArray());
            info.AddIds.AddRange(annotModifyInfo.AddIds.ToArray());
            foreach (String id in info.AddIds)
            {
                AnnotInfo ai = GetAnnotInfo(id);
                if (ai != null)
                {
                    info.AnnotInfos.Add(ai);
                }
            }
            return info;
        }

        /// <summary>
        /// Empties AddIds, for example once those changes have been handled, and rewrites the
        /// record.
        /// </summary>
        public void RemoveAnnotModifyAddIds()
        {
            this.annotModifyInfo.AddIds.Clear();
            SaveAnnotModifyInfo();
        }

        /// <summary>
        /// Same as above for RemovedIds.
        /// </summary>
        public void RemoveAnnotModifyRemovedds()
        {
            this.annotModifyInfo.RemovedIds.Clear();
            SaveAnnotModifyInfo();
        }

        /// <summary>
        /// Stores the given value as-is and persists it at once.
        /// </summary>
        public void SetModified(long modified)
        {
            this.annotModifyInfo.Modified = modified;
            SaveAnnotModifyInfo();
        }

        public void SaveAnnotModifyInfo()
        {
            try
            {
                String result = JsonConvert.SerializeObject(this.annotModifyInfo);
                // Before Load the path is empty, so the write throws and is only logged.
                File.WriteAllText(this.modifiedFile, result);
            }
            catch (Exception x)
            {
                logger.Error(x);
            }
        }        

        #endregion
    }
}
