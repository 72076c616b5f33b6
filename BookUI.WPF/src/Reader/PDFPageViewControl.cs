using BookCore.Entity;
using BookCore.Interface;
using BookCore.Util;
using BookUI.WPF.Helper;
using NLog;
using PelbeLixContext;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bitmap = System.Drawing.Bitmap;
using DrawingPoint = System.Drawing.Point;
using PointF = foxit.common.fxcrt.PointF;

namespace BookUI.WPF.Reader
{
    /// <summary>
    /// WPF view of a book: shows the page bitmap of PDFPageViewControlUtil with the ink of
    /// PDFAnnotInkUtil on it, and turns mouse input into page points for the tool modes
    /// "normal" (open a clicked icon), "insert", "ink" and "eraser".
    /// </summary>
    public class PDFPageViewControl : UserControl
    {
        private static Logger logger = LogManager.GetLogger(typeof(PDFPageViewControl).FullName);

        private PDFPageViewControlUtil util = new PDFPageViewControlUtil();
        private PDFAnnotInkUtil ink;
        private System.Windows.Controls.Image image = new System.Windows.Controls.Image();
        private Dictionary<string, OpenResDelegate> openResDelegates = new Dictionary<string, OpenResDelegate>();
        /// <summary>
        /// The displayed pages without ink; redrawn when the layout or the annotations change.
        /// </summary>
        private Bitmap pageBitmap;
        private string user;
        private int drawPageIndex = -1;

        public ResOpenHelper resOpenHelper = new ResOpenHelper();

        public PDFPageViewControl()
        {
            ink = new PDFAnnotInkUtil(util);
            util.ActRefreshInk = () => ink.RefreshInk();
            image.Stretch = Stretch.Fill;
            Background = Brushes.Transparent;
            Content = image;
        }

        #region 属性
        public string Platform { get { return util.Platform; } set { util.Platform = value; } }
        public string User { set { user = value; ink.Username = value; } }
        public string UserId { set { ink.UserId = value; } }
        public System.Drawing.Color PencilColor { set { ink.PencilColor = value; } }
        public float PencilWidth { set { ink.PencilWidth = value; } }
        public int EraseWidth { set { ink.EraserWidth = value; } }
        public int DpiX { set { util.DpiX = value; GraphicContext.DPIRatio = value / 96f; } }
        public int DpiY { set { util.DpiY = value; } }
        /// <summary>
        /// "normal", "insert", "ink" or "eraser".
        /// </summary>
        public string ToolMode { get; set; } = "normal";
        /// <summary>
        /// Called with the document page index and the page point of a click in "insert" mode, and
        /// before a stroke starts in "ink" and "eraser" mode; false refuses the action.
        /// </summary>
        public Func<int, int, int, bool> OnAddResDlg { get; set; }
        public string openWay { set { resOpenHelper.OpenWay = value; } }
        #endregion

        /// <summary>
        /// A click on an icon of this type calls d instead of opening the resource.
        /// </summary>
        public void AddOpenResDelegate(string type, OpenResDelegate d)
        {
            openResDelegates[type] = d;
        }

        public bool OpenPDF(string file)
        {
            if (util.PDFReaderDoc != null && util.FileName == file)
            {
                return true;
            }
            if (util.PDFReaderDoc != null)
            {
                ink.Release();
            }
            if (!util.OpenPDF(file))
            {
                return false;
            }
            AnnotInfoUtil.Instance.Load(GetBookFolder(), Platform, user);
            if (util.AnnotDefDic.Count == 0)
            {
                util.InitInnerAnnotDefinitions();
            }
            UpdateClientRectangle();
            util.CalculateZoomFactor();
            util.SetVisiblePage();
            ink.Loaded();
            RenderPage();
            return true;
        }

        public void SwitchPageMode()
        {
            util.CurPageMode = util.CurPageMode == PageMode.DoublePage ? PageMode.SinglePage : PageMode.DoublePage;
            Relayout();
        }

        public bool ZoomIn()
        {
            bool result = util.ZoomIn();
            RenderPage();
            return result;
        }

        public bool ZoomOut()
        {
            bool result = util.ZoomOut();
            RenderPage();
            return result;
        }

        public void ClearInk()
        {
            ink.ClearInk(true);
            RenderPage();
        }

        public void GoToPage(int docIndex)
        {
            if (util.GoToPage(docIndex))
            {
                RenderPage();
            }
        }

        public void GoToNextPage()
        {
            if (util.GoToNextPage())
            {
                RenderPage();
            }
        }

        public void GoToPrePage()
        {
            if (util.GoToPrePage())
            {
                RenderPage();
            }
        }

        public List<Catalog> GetBookCatalog()
        {
            return util.GetBookCatalog();
        }

        /// <summary>
        /// -100000 means the page is not a textbook page.
        /// </summary>
        public int GetBookPageIndex(int docIndex)
        {
            return util.GetBookPageIndex(docIndex);
        }

        /// <summary>
        /// -1 means the current page.
        /// </summary>
        public string GetChapterId(int pageIndex = -1)
        {
            return util.GetChapterId(pageIndex);
        }

        public int GetCurBookPageIndex()
        {
            return util.GetCurBookPageIndex();
        }

        public int GetCurPageIndex()
        {
            return util.GetCurrentPageIndex();
        }

        public string GetBookFolder()
        {
            return BookCore.Util.Util.GetBookFolderByBookFile(util.FileName);
        }

        public bool AddAnnot(AnnotInfo info, ref string id)
        {
            string newId;
            bool result = util.AddAnnot(info, out newId);
            id = newId;
            RenderPage();
            return result;
        }

        public bool EditAnnot(AnnotInfo info)
        {
            return util.EditAnnot(info);
        }

        public bool AddClientResJson(string json)
        {
            return util.AddClientResJson(json);
        }

        public void ShowAnnot(string platform, List<string> types)
        {
            ShowOrHideAnnot(platform, types, true);
        }

        public void HideAnnot(string platform, List<string> types)
        {
            ShowOrHideAnnot(platform, types, false);
        }

        /// <summary>
        /// Sets the engine's flag too, so the layer keeps its state when other pages load.
        /// </summary>
        private void ShowOrHideAnnot(string platform, List<string> types, bool show)
        {
            if (platform == "product")
            {
                util.isHideAnnot = !show;
            }
            else if (types != null && types.Contains("Mark"))
            {
                util.isHideMarkAnnot = !show;
            }
            else
            {
                util.isHideSelfAnnot = !show;
            }
            foreach (string type in types ?? new List<string>() { "" })
            {
                if (show)
                {
                    util.ShowAnnot(platform, type);
                }
                else
                {
                    util.HideAnnot(platform, type);
                }
            }
            RenderPage();
        }

        /// <summary>
        /// Reads the user's annotations and ink from disk again, e.g. after an import or a sync.
        /// </summary>
        public void Reload()
        {
            if (util.PDFReaderDoc == null)
            {
                return;
            }
            AnnotInfoUtil.Instance.Load(GetBookFolder(), Platform, user);
            util.SetVisiblePage();
            // ink.Reload clears only the shown pages before it reads the FDF into every page.
            for (int i = 0; i < util.GetPageCount(); i++)
            {
                ink.ClearInk(false, i);
            }
            ink.Reload();
            RenderPage();
        }

        public void Release()
        {
            ink.Release();
            util.Release();
            if (pageBitmap != null)
            {
                pageBitmap.Dispose();
                pageBitmap = null;
            }
        }

        public void UpdateControlSize()
        {
            UpdateClientRectangle();
            Relayout();
        }

        private void UpdateClientRectangle()
        {
            // The binding sets Width before the layout pass updates ActualWidth.
            double width = double.IsNaN(Width) ? ActualWidth : Width;
            double height = double.IsNaN(Height) ? ActualHeight : Height;
            util.ClientRectangle = new System.Drawing.RectangleF(0, 0, (float)width, (float)height);
        }

        private void Relayout()
        {
            if (util.PDFReaderDoc == null || util.ClientHeight <= 0)
            {
                return;
            }
            util.CalculateZoomFactor();
            util.SetVisiblePage();
            RenderPage();
        }

        #region 绘制
        /// <summary>
        /// Renders the displayed pages again, then shows them with the ink.
        /// </summary>
        private void RenderPage()
        {
            if (util.PDFReaderDoc == null || util.ClientWidth <= 0 || util.ClientHeight <= 0)
            {
                return;
            }
            if (pageBitmap != null)
            {
                pageBitmap.Dispose();
            }
            pageBitmap = util.GetPageBitmapNew();
            ShowPage();
        }

        /// <summary>
        /// Shows the last rendered pages with the current ink on them.
        /// </summary>
        private void ShowPage()
        {
            if (pageBitmap == null)
            {
                return;
            }
            using (Bitmap bitmap = new Bitmap(pageBitmap))
            {
                ink.Render(bitmap);
                var rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
                BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                try
                {
                    double dpi = 96 * GraphicContext.DPIRatio;
                    image.Source = BitmapSource.Create(bitmap.Width, bitmap.Height, dpi, dpi, PixelFormats.Bgra32, null,
                        data.Scan0, data.Stride * bitmap.Height, data.Stride);
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
            }
        }
        #endregion

        #region 鼠标
        /// <summary>
        /// The document page under a point of this control, -1 when there is none. docPoint
        /// gets the page point.
        /// </summary>
        private int GetPageAt(Point pos, ref PointF docPoint)
        {
            if (util.PDFReaderDoc == null)
            {
                return -1;
            }
            DrawingPoint point = new DrawingPoint((int)pos.X, (int)pos.Y);
            var page = util.GetPage(point);
            if (page == null)
            {
                return -1;
            }
            int pageIndex = page.GetPageIndex();
            if (!util.WindowToDoc(pageIndex, point, ref docPoint))
            {
                return -1;
            }
            return pageIndex;
        }

        /// <summary>
        /// The event is left unhandled, so the window still sees the click.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            Point pos = e.GetPosition(this);
            PointF docPoint = new PointF();
            int pageIndex = GetPageAt(pos, ref docPoint);
            if (pageIndex < 0)
            {
                return;
            }
            try
            {
                if (ToolMode == "insert")
                {
                    OnAddResDlg?.Invoke(pageIndex, (int)docPoint.x, (int)docPoint.y);
                }
                else if (ToolMode == "ink" || ToolMode == "eraser")
                {
                    if (OnAddResDlg != null && !OnAddResDlg(pageIndex, (int)docPoint.x, (int)docPoint.y))
                    {
                        return;
                    }
                    drawPageIndex = pageIndex;
                    // The page's ink leaves the page for the stroke and is drawn as lines.
                    ink.OnMouseDown(ToolMode, pos, docPoint, pageIndex);
                    RenderPage();
                }
                else
                {
                    OpenAnnotAt(pageIndex, docPoint);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (drawPageIndex < 0 || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Point pos = e.GetPosition(this);
            PointF docPoint = new PointF();
            GetPageAt(pos, ref docPoint);
            ink.OnMouseMove(ToolMode, pos, docPoint, drawPageIndex);
            ShowPage();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (drawPageIndex < 0 || e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            Point pos = e.GetPosition(this);
            PointF docPoint = new PointF();
            GetPageAt(pos, ref docPoint);
            ink.OnMouseUp(ToolMode, pos, docPoint, drawPageIndex);
            drawPageIndex = -1;
            RenderPage();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (drawPageIndex < 0)
            {
                return;
            }
            ink.OnMouseLeave(ToolMode, drawPageIndex);
            drawPageIndex = -1;
            RenderPage();
        }

        /// <summary>
        /// Opens the visible icon under the point: through the opener registered for its type,
        /// else through resOpenHelper.
        /// </summary>
        private void OpenAnnotAt(int pageIndex, PointF docPoint)
        {
            // The icons of the clicked page, by unique id: in double-page mode both pages use
            // the same page space.
            var pageAnnotIds = new HashSet<string>();
            var pdfPage = util.GetPage(pageIndex).GetPDFPage();
            int annotCount = pdfPage.GetAnnotCount();
            for (int i = 0; i < annotCount; i++)
            {
                var annot = pdfPage.GetAnnot(i);
                pageAnnotIds.Add(annot.GetUniqueID());
                annot.Dispose();
            }
            foreach (AnnotScreenPair pair in util.AnnotScreenPairList)
            {
                AnnotInfo ai = pair.AnnotInfo;
                if (ai == null || !pageAnnotIds.Contains(pair.PDFAnnot.GetUniqueID()))
                {
                    continue;
                }
                var rect = pair.PDFAnnot.GetRect();
                if (docPoint.x < rect.left || docPoint.x > rect.right || docPoint.y < rect.bottom || docPoint.y > rect.top)
                {
                    continue;
                }
                if (resOpenHelper.IsHidden(ai))
                {
                    continue;
                }
                OpenResDelegate d;
                if (openResDelegates.TryGetValue(ai.Type ?? "", out d))
                {
                    d(new AnnotArg() { AnnotInfo = ai });
                }
                else
                {
                    resOpenHelper.Open(ai, GetBookFolder(), user);
                }
                return;
            }
        }
        #endregion
    }
}
