/*
 * Reads the mouse-press action and the custom dictionary keys of a PDF annotation through the
 * Foxit SDK, and turns a link-style annotation into an AnnotInfo. IsProductAnnot and
 * GetAnnotInfoByProductAnnot both get the action from GetAction and dispose of it in their finally
 * blocks, so every SDK wrapper created here is released on each return path. OpenProductAnnot runs
 * the check first and then the extraction. Three private helpers read string, float and int
 * entries, turning a missing dictionary, key or entry into an empty string or zero.
 */
using System;
using System.Drawing;
using System.Windows;
using BookCore.Entity;
using foxit.common;
using foxit.common.fxcrt;
using foxit.pdf;
using foxit.pdf.actions;
using foxit.pdf.annots;
using foxit.pdf.objects;
using NLog;
using Action = foxit.pdf.actions.Action;

namespace BookCore.Util
{
    public class PDFAnnotUtil
    {
        /// <summary>
        /// logger
        /// </summary>
        private static Logger logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// 判断当前注解是否关联商品
        /// </summary>
        /// <param name="annot">当前操作注解</param>
        /// <returns>true 表示注解是商品注解 false 表示不是</returns>
        public static bool IsProductAnnot(Annot annot)
        {
            // The action is fetched before the try so that the finally block can dispose it
            // whichever branch returns.
            Action action = GetAction(annot);
            try
            {
                if (action == null)
                {
                    return false;
                }

                // An action that exists but is empty still counts as not linked, so only a
                // non-empty mouse-press action gives true.
                if (action.IsEmpty())
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // SDK errors are logged and reported as false rather than passed to the caller.
                logger.Error(ex);
                return false;
            }
            finally
            {
                if (action != null)
                {
                    action.Dispose();
                }
            }
        }

        /// <summary>
        /// 打开商品注解
        /// </summary>
        /// <param name="annot"></param>
        public static void OpenProductAnnot(Annot annot)
        {
            // Annotations without a non-empty mouse-press action are ignored without logging
            // anything.
            if (!IsProductAnnot(annot))
            {
                return;
            }

            AnnotInfo annotInfo = GetAnnotInfoByProductAnnot(annot);
            if (annotInfo == null)
            {
                logger.Error("can not get AnnotInfo obj by foxit annot object");
                return;
            }
        }

        /// <summary>
        /// 获取点击的action
        /// </summary>
        /// <param name="annot"></param>
        private static Action GetAction(Annot annot)
        {
            // The AdditionalAction wrapper is disposed here, but the Action it returns belongs to
            // the caller, and both callers dispose it themselves.
            AdditionalAction addAction = new AdditionalAction(annot);
            try
            {
                return addAction.GetAction(AdditionalAction.TriggerEvent.e_TriggerAnnotMouseButtonPressed);
            }
            catch (Exception)
            {
                // Any SDK failure while reading the trigger becomes null, which callers treat the
                // same as having no action.
                return null;
            }
            finally
            {
                addAction.Dispose();
            }
        }

        /// <summary>
        /// 通过商品注解获取原始DG对应的注解
        /// </summary>
        /// <param name="annot"></param>
        public static AnnotInfo GetAnnotInfoByProductAnnot(Annot annot)
        {
            URIAction uriAction = null;
            PDFDictionary dict = null;
            Action action = GetAction(annot);
            try
            {
                if (action == null)
                {
                    return null;
                }

                if (action.IsEmpty())
                {
                    return null;
                }

                // Only URI actions are accepted, so annotations with any other action type give
                // null even though IsProductAnnot reports them as true.
                if (action.GetType() != Action.Type.e_TypeURI)
                {
                    return null;
                }

                uriAction = new URIAction(action);
                //商品类型
                dict = annot.GetDict();
                AnnotInfo annotInfo = new AnnotInfo();
                // SourceType takes precedence, and "type" is read only when SourceType is missing
                // or blank.
                annotInfo.Type = GetPDFDictStringVal(dict, "SourceType");
                annotInfo.HotAreaType = GetPDFDictStringVal(dict, "HotAreaType");

                string relativePath = GetPDFDictStringVal(dict, "RelativePath");
                // The helper returns an empty string rather than null, so LastIndexOf is safe
                // here. For example, "media/ch1/clip.mp4" gives index 9 and Name "clip.mp4". A
                // path with no slash (-1) or only a leading slash (0) falls back to the "name"
                // key.
                int index = relativePath.LastIndexOf("/");
                if (index > 0)
                {
                    annotInfo.Name = relativePath.Substring((index + 1));
                }
                else
                {
                    annotInfo.Name = GetPDFDictStringVal(dict, "name");
                }
                annotInfo.Id = GetPDFDictStringVal(dict, "resId");
                annotInfo.BookId = GetPDFDictStringVal(dict, "bookId");
                annotInfo.ChapterId = GetPDFDictStringVal(dict, "chapterId");
                annotInfo.PageIndex = GetPDFDictIntVal(dict, "pageIndex");
                if (string.IsNullOrEmpty(annotInfo.Type))
                {
                    annotInfo.Type = GetPDFDictStringVal(dict, "type");
                }

                annotInfo.Platform = GetPDFDictStringVal(dict, "platform");
                // A blank platform entry defaults to "product". This call fetches and disposes a
                // second copy of the action.
                if (IsProductAnnot(annot)
                    && annotInfo.Platform == "")
                {
                    annotInfo.Platform = "product";
                }
                
                annotInfo.RealName = GetPDFDictStringVal(dict, "realName");
                annotInfo.Size = GetPDFDictIntVal(dict, "size");
                annotInfo.Text = GetPDFDictStringVal(dict, "text");
                //异常坐标处理
                annotInfo.XF = GetPDFDictFloatVal(dict, "x");
                annotInfo.YF = GetPDFDictFloatVal(dict, "y");
                // Both coordinates at zero, whether missing or stored as zero, switch to the
                // annotation rectangle. For example, a rect with left 72 and bottom 500 gives XF
                // 72 and YF 500. A point where only one coordinate is zero keeps the stored
                // values.
                if (annotInfo.XF == 0.0F && annotInfo.YF == 0.0F)
                {
                    annotInfo.XF = annot.GetRect().left;
                    annotInfo.YF = annot.GetRect().bottom;
                }
                
                return annotInfo;
            }
            catch (Exception ex)
            {
                // Any failure while reading the dictionary drops the whole result to null instead
                // of returning a partly filled AnnotInfo.
                logger.Error(ex);
                return null;
            }
            finally
            {
                // Each wrapper is checked for null because an early return can leave uriAction and
                // dict unassigned.
                if (uriAction != null)
                {
                    uriAction.Dispose();
                }

                if (dict != null)
                {
                    dict.Dispose();
                }

                if (action != null)
                {
                    action.Dispose();
                }
            }
        }

        /// <summary>
        /// 获取PDFDictionary中字符串属性
        /// </summary>
        /// <param name="dict">PDFD字典</param>
        /// <param name="key">需要获取值的key</param>
        /// <returns>如果获取键值则返回值字符串否则返回空字符串</returns>
        private static string GetPDFDictStringVal(PDFDictionary dict, string key)
        {
            // Every caller in this class passes a literal key, so in practice only a null
            // dictionary reaches this warning.
            if (dict == null || string.IsNullOrEmpty(key))
            {
                logger.Warn("the param dict or key is empty");
                return ("");
            }

            PDFObject ele = dict.GetElement(key);
            if (ele == null)
            {
                return "";
            }

            // The entry is read with GetName, so the value comes back as a name string and
            // surrounding whitespace is trimmed, for example " video " becomes "video".
            string val = ele.GetName();
            if (string.IsNullOrEmpty(val))
            {
                return "";
            }
            
            return val.Trim();
        }

        /// <summary>
        /// 获取PDFDictionary中Float属性
        /// </summary>
        /// <param name="dict">PDFDictionary中Float属性</param>
        /// <param name="key">获取键值的key</param>
        /// <returns></returns>
        private static float GetPDFDictFloatVal(PDFDictionary dict, string key)
        {
            if (dict == null || string.IsNullOrEmpty(key))
            {
                logger.Warn("the param dict or key is empty");
                return 0.0f;
            }

            PDFObject ele = dict.GetElement(key);
            if (ele == null)
            {
                return 0.0f;
            }

            // A missing entry gives 0, which for the x and y keys triggers the rectangle fallback
            // in the caller.
            return ele.GetFloat();
        }

        /// <summary>
        /// 获取PDFDictionary中int属性
        /// </summary>
        /// <param name="dict">PDFDictionary对象</param>
        /// <param name="key">获取键值对的key</param>
        /// <returns></returns>
        private static int GetPDFDictIntVal(PDFDictionary dict, string key)
        {
            if (dict == null || string.IsNullOrEmpty(key))
            {
                logger.Warn("the param dict or key is empty");
                return 0;
            }

            PDFObject ele = dict.GetElement(key);
            if (ele == null)
            {
                return 0;
            }

            // A missing size or pageIndex entry gives 0, so callers cannot tell it apart from a
            // stored zero.
            return ele.GetInteger();
        }

    }
}
