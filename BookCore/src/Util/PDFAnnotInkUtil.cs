/*
 * Lets the user draw and erase freehand ink over displayed PDF pages and keeps the result as Foxit
 * ink annotations saved to a per-user FDF file. While a stroke is in progress it lives as
 * DPI-scaled window points smoothed by a cardinal spline, which Render paints onto a transparent
 * layer where eraser strokes clear pixels. On mouse up, CaculateInkPoints splits ink strokes at
 * transparent pixels, converts them to page coordinates and rebuilds the page's annotations before
 * SaveInkToFDF writes them all. annotInkPairListDic owns the native annotation objects per page,
 * and SetDrawMode swaps the drawn and parked stroke lists.
 */
using foxit.pdf;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows;

using BookCore.Entity;
using BookCore.PDF;
using BookCore.Util;
using PelbeLixContext;
using foxit.common.fxcrt;
using foxit.common;
using foxit.pdf.annots;
using foxit.fdf;
using PointF = foxit.common.fxcrt.PointF;

namespace BookCore.Util
{
    /// <summary>
    /// One instance serves one PDFPageViewControlUtil, whose current page index, displayed page
    /// list and coordinate conversions every drawing and annotation step relies on.
    /// </summary>
    public class PDFAnnotInkUtil
    {
        private static NLog.Logger logger = NLog.LogManager.GetLogger(typeof(PDFAnnotInkUtil).FullName);

        /// <summary>
        /// Per page index, the native annotation, ink and path objects created or loaded for that
        /// page; a page's entries are disposed and cleared before its ink is rebuilt, and
        /// SaveInkToFDF exports every annotation held here.
        /// </summary>
        private Dictionary<int, List<AnnotInkPair>> annotInkPairListDic = new Dictionary<int, List<AnnotInkPair>>();

        /// <summary>
        /// Graphics over the caller's bitmap, created and disposed within each Render call.
        /// </summary>
        private System.Drawing.Graphics finalGraphic;
        /// <summary>
        /// Raw DPI-scaled mouse points per ink stroke; its last entry grows together with the last
        /// entry of inkLinePointLists, whose points are replaced by the spline through these raw
        /// points.
        /// </summary>
        private List<List<System.Drawing.PointF>> inkPointLists = new List<List<System.Drawing.PointF>>();
        /// <summary>
        /// Strokes that Render draws in GDI mode; in Annot mode SetDrawMode empties it and the
        /// strokes wait in inkLineTempPointLists.
        /// </summary>
        private List<WinPointList> inkLinePointLists = new List<WinPointList>();
        /// <summary>
        /// Lines parked here while in Annot mode, where the page draws them as annotations; SetDrawMode
        /// swaps them with inkLinePointLists, so GDI drawing and erasing start from them.
        /// </summary>
        private List<WinPointList> inkLineTempPointLists = new List<WinPointList>();

        /// <summary>
        /// Raw DPI-scaled mouse points per eraser stroke, paired by last entry with the spline
        /// points in eraseLinePointList.
        /// </summary>
        private List<List<System.Drawing.PointF>> erasePointList = new List<List<System.Drawing.PointF>>();
        /// <summary>
        /// Eraser strokes that Render draws with transparent SourceCopy pens; they live only until
        /// CaculateInkPoints, ClearInk or RefreshInk empties them.
        /// </summary>
        private List<WinPointList> eraseLinePointList = new List<WinPointList>();

        private System.Drawing.Color pencilColor = System.Drawing.Color.Red;
        /// <summary>
        /// Width given to new ink strokes and, through AddInk, to the annotation border; AddInk
        /// falls back to 6 only when passed -1.
        /// </summary>
        private float pencilWidth = 6;
        /// <summary>
        /// Render reads this field for every erase stroke, not the width stored in each stroke.
        /// </summary>
        private int eraserWidth = 6;
        /// <summary>
        /// Passed to Spline.CardinalSpline together with each stroke's raw points to produce the
        /// smoothed polyline that is drawn and saved.
        /// </summary>
        private const int curvePointCount = 20;

        /// <summary>
        /// Source of the PDF document, page list, coordinate conversions and file name; set once in
        /// the constructor.
        /// </summary>
        private PDFPageViewControlUtil pDFPageViewControlUtil;
        /// <summary>
        /// Starts as None so the first SetDrawMode call, to either Annot or GDI, performs the list
        /// swap.
        /// </summary>
        private DrawMode CurrentDrawMode = DrawMode.None;

        /// <summary>
        /// Win32 call that confines the cursor to a rectangle in screen coordinates and returns
        /// false on failure.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool ClipCursor(ref RECT lpRect);

        /// <summary>
        /// Field order must stay Left, Top, Right, Bottom because the struct is passed by reference
        /// to ClipCursor as the Win32 RECT layout.
        /// </summary>
        public struct RECT
        {
            public int Left;        // x position of upper-left corner 
            public int Top;         // y position of upper-left corner 
            public int Right;        // x position of lower-right corner 
            public int Bottom;       // y position of lower-right corner 

            public RECT(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }
        }

        /// <summary>
        /// Picks the screen whose working area starts furthest right and clips the cursor to a
        /// rectangle from the origin up to that screen's left edge, or up to its right edge when it
        /// is the primary screen. ClipCursor returns false when the clip fails.
        /// </summary>
        public static bool Default()
        {
            // 获取最右边的屏幕
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.AllScreens.OrderByDescending(t => t.WorkingArea.X).First();

            // Example: a 1920-wide primary screen at X 0 and a second screen at X 1920 pick the
            // second screen, giving (0, 0, 1920, its bottom); a single 1920-wide screen is
            // primary, giving (0, 0, 1920, its bottom).
            RECT r = new RECT(0, 0, screen.Primary ? screen.Bounds.Right : screen.Bounds.X, screen.Bounds.Bottom);

            // 禁止鼠标移动到副屏
            return ClipCursor(ref r);
        }
        public PDFAnnotInkUtil(PDFPageViewControlUtil pDFPageViewControlUtil)
        {
            this.pDFPageViewControlUtil = pDFPageViewControlUtil;
        }

        /// <param name="bitmap">上一层位图</param>
        public void Render(Bitmap bitmap)
        {
            // 笔迹位图

            if (inkBitmap != null)
            {
                // A fresh layer is allocated on every call at the caller's bitmap size, so the
                // previous one is disposed first.
                inkBitmap.Dispose();
            }
            // A new Bitmap starts fully transparent, so only ink pixels are opaque and eraser
            // strokes can clear them without touching the caller's image; CaculateInkPoints later
            // reads these pixels.
            inkBitmap = new Bitmap(bitmap.Width, bitmap.Height);

            //制作笔迹线的图层
            Graphics inkBitmapGraphic = Graphics.FromImage(inkBitmap);
            inkBitmapGraphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            inkBitmapGraphic.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighSpeed;

            foreach (WinPointList wpl in inkLinePointLists)
            {
                // DrawLines needs at least two points, so a stroke from a click without movement
                // is skipped; null entries can come from ToWinPointList.
                if (wpl != null && wpl.PointList.Count > 1)
                {
                    using (Pen pen = new Pen(wpl.PencilColor, wpl.PencilWidth))
                    {
                        inkBitmapGraphic.DrawLines(pen, wpl.PointList.ToArray());
                    }
                }
            }

            //做擦除线的图层

            foreach (WinPointList wpl in eraseLinePointList)
            {
                if (wpl != null && wpl.PointList.Count > 1)
                {
                    // SourceCopy makes the transparent pen replace pixels instead of blending over
                    // them, which is what clears the ink; the mode stays set on this Graphics for
                    // the remaining erase strokes.
                    inkBitmapGraphic.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                    using (Pen pen = new Pen(Color.Transparent, eraserWidth))
                    {
                        inkBitmapGraphic.DrawLines(pen, wpl.PointList.ToArray());
                    }
                }
            }

            // 图层叠加
            finalGraphic = Graphics.FromImage(bitmap);
            // Drawn with default SourceOver compositing, so cleared pixels let the caller's bitmap
            // show through unchanged.
            finalGraphic.DrawImage(inkBitmap, new System.Drawing.Rectangle(0, 0, inkBitmap.Width, inkBitmap.Height));

            inkBitmapGraphic.Dispose();
            finalGraphic.Dispose();
        }
        /// <summary>
        /// Clears ink from every displayed page, then disposes the native objects of all pages in
        /// the dictionary, displayed or not, and empties it; the result is true whatever ClearInk
        /// returned.
        /// </summary>
        public bool Release()
        {
            ClearInk();

            foreach(KeyValuePair<int, List<AnnotInkPair>> kv in annotInkPairListDic)
            {
                DisposeAnnotInkPairList(kv.Value);
            }

            annotInkPairListDic.Clear();

            return true;
        }
        /// <param name="pageIndex">-1表示清除所有</param>
        public bool ClearInk(bool savefdf = false, int pageIndex = -1)
        {
            // A negative index clears every displayed page, any other only that page; the first
            // page whose removal returns false ends the call with false before any stroke list is
            // emptied.
            if (pageIndex < 0)
            {
                foreach(PageToDisplay ptd in pDFPageViewControlUtil.PageToDisplayInfoList)
                {
                    if ( !RemoveInkAnnots(ptd.page_index) )
                    {
                        return false;
                    }
                }
            }
            else if ( !RemoveInkAnnots(pageIndex) )
            {
                return false;
            }

            // All stroke lists are emptied, even when only one page index was given.
            inkLinePointLists.Clear();
            inkLineTempPointLists.Clear();
            inkPointLists.Clear();
            eraseLinePointList.Clear();
            erasePointList.Clear();
            
            if (savefdf)
            {
                // 将批注保存到fdf文件中
                modified = true;
                // SaveInkToFDF writes nothing while modified is false, so the flag is raised
                // around the call; the cleared pages now have empty dictionary lists, so their ink
                // is absent from the saved file.
                SaveInkToFDF();
                modified = false;
            }

            return true;
        }
        /// <summary>
        /// Imports the FDF annotations into the document, wraps each ink annotation of every
        /// non-filtered page in an AnnotInkPair keyed by page, and converts those on displayed
        /// pages to window strokes before switching to Annot mode.
        /// </summary>
        public void Loaded()
        {
            LoadInkFromFDF();

            // Resetting to None keeps the final SetDrawMode(Annot) from being skipped, so the
            // strokes built here move to the parked list.
            CurrentDrawMode = DrawMode.None;

            int pageCount = pDFPageViewControlUtil.GetPageCount();
            for (int i = 0; i < pageCount; ++i)
            {
                if (pDFPageViewControlUtil.GetBookPageIndex(i) == -100000)  //过滤空白页
                {
                    continue;
                }

                PDFPage pdfpage = GetPDFPage(i);
                if (pdfpage == null)
                {
                    // A page that cannot be fetched ends the whole load, skipping the remaining
                    // pages and the final mode switch.
                    return;
                }

                int annotcount = pdfpage.GetAnnotCount();
                for (int j = 0; j < annotcount; ++j)
                {
                    Annot annot = pdfpage.GetAnnot(j);
                    // Annotations that are not kept are disposed at once; kept ones belong to
                    // their AnnotInkPair and are disposed through DisposeAnnotInkPairList.
                    if (annot.IsEmpty())
                    {
                        annot.Dispose();
                        continue;
                    }
                    if (annot.GetType() != Annot.Type.e_Ink)
                    {
                        annot.Dispose();
                        continue;
                    }

                    Ink pdfInk = new Ink(annot);

                    AnnotInkPair aip = new AnnotInkPair();
                    aip.PDFAnnot = annot;
                    aip.PDFInk = pdfInk;
                    // The ink list is in PDF page coordinates; ToWinPointList maps it to window
                    // pixels for display.
                    aip.Path = pdfInk.GetInkList();

                    this.pDFPageViewControlUtil.PageToDisplayInfoList.ForEach(p =>
                    {
                        // Only displayed pages get window strokes; annotations on other pages stay
                        // in the dictionary until RefreshInk converts them.
                        if (i == p.page_index)
                        {
                            // 从pdf应用批注的起始坐标转换成窗口中显示的坐标，保存到WinPointList中
                            // 然后再RenderTarget的脏区特性，会继续绘制
                            WinPointList wpl = ToWinPointList(p.page_index, aip);

                            // 会被两个页面分别添加
                            inkLinePointLists.Add(wpl);
                        }
                    });

                    // The page's list is created on first use, so pages without ink get no
                    // dictionary entry.
                    if (!annotInkPairListDic.ContainsKey(i))
                    {
                        annotInkPairListDic[i] = new List<AnnotInkPair>();
                    }
                    annotInkPairListDic[i].Add(aip);
                }
            }

            // Moves the converted strokes into inkLineTempPointLists, where they wait until a
            // mouse down switches to GDI mode.
            SetDrawMode(DrawMode.Annot);
        }
        /// <summary>
        /// Disposes all stored objects, removing ink annotations from the displayed pages, then
        /// imports the FDF again and rebuilds the stroke lists.
        /// </summary>
        public void Reload()
        {
            Release();

            Loaded();
        }

        #region 参数变化引起的事件

        /// <summary>
        /// Applies only to strokes started afterwards, since NewInkPointList copies the color into
        /// each stroke.
        /// </summary>
        public System.Drawing.Color PencilColor 
        {
            get
            {
                return this.pencilColor;
            }
            set
            {
                this.pencilColor = value;
            }
        }
        /// <summary>
        /// Applies only to strokes started afterwards, since NewInkPointList copies the width into
        /// each stroke.
        /// </summary>
        public float PencilWidth 
        {
            get
            {
                return this.pencilWidth;
            }
            set
            {
                this.pencilWidth = value;
            }
        }
        /// <summary>
        /// Unlike the pencil settings, a change affects every erase stroke at the next Render,
        /// because Render reads the field directly.
        /// </summary>
        public int EraserWidth
        {
            get
            {
                return this.eraserWidth;
            }
            set
            {
                this.eraserWidth = value;
            }
        }

        /// <summary>
        /// Together with UserId, passed to Util.GetFDFilePath to choose the FDF file for loading
        /// and saving.
        /// </summary>
        public string Username { get; set; }
        public string UserId { get; set; }
        #endregion

        #region 鼠标事件及备份OnMouseDown系列事件
        /// <summary>
        /// Ink layer built by Render; CaculateInkPoints reads its pixels, disposes it and treats
        /// null as no rendered layer.
        /// </summary>
        private Bitmap inkBitmap = null;
        /// <summary>
        /// Set by mouse moves in ink or eraser mode and cleared on mouse up; it picks the branch in
        /// OnMouseUp and CaculateInkPoints, and SaveInkToFDF writes nothing while it is false.
        /// </summary>
        private bool modified = false;
        /// <summary>
        /// Set by a mouse down that starts a stroke, so a mouse up or leave without a preceding
        /// down converts and saves nothing.
        /// </summary>
        private bool leftDown = false;

        /// <summary>
        /// For "ink" or "eraser" it starts a new stroke at the pointer; ink returns HANDLED, eraser
        /// HANDLED_NONE, and any other tool leaves all state untouched and returns UNHANDLED.
        /// </summary>
        public FuncResule OnMouseDown(string toolMode, System.Windows.Point winPoint, PointF docPoint, int pageIndex)
        {
            if (toolMode == "ink")
            {
                // Removing the page's ink annotations leaves its ink only as GDI strokes until
                // mouse up rebuilds the annotations.
                RemoveInkAnnots(pageIndex);

                leftDown = true;

                // The switch brings back the strokes parked in Annot mode, so the new stroke is
                // appended after them and erasing can reach them.
                SetDrawMode(DrawMode.GDI);

                // The raw list and the drawn stroke are added together, keeping their last entries
                // paired for AddInkPoint.
                NewInkPointList();
                AddInkPoint((float)winPoint.X, (float)winPoint.Y);

                return FuncResule.HANDLED;
            }
            else if (toolMode == "eraser")
            {
                RemoveInkAnnots(pageIndex);

                leftDown = true;

                SetDrawMode(DrawMode.GDI);

                NewErasePointList();
                AddErasePoint((float)winPoint.X, (float)winPoint.Y);

                return FuncResule.HANDLED_NONE;
            }

            return FuncResule.UNHANDLED;
        }
        /// <summary>
        /// Extends the stroke begun by the last OnMouseDown and marks the ink modified; the current
        /// page is fetched only to check it exists, and a missing page returns HANDLED_NONE without
        /// adding the point.
        /// </summary>
        public FuncResule OnMouseMove(string toolMode, System.Windows.Point winPoint, PointF docPoint, int pageIndex)
        {
            PDFPage pdfPage = GetPDFPage();
            if (pdfPage == null)
            {
                logger.Error("the GetCurrentPDFPage() is null");
                return FuncResule.HANDLED_NONE;
            }

            if (toolMode == "ink")
            {
                AddInkPoint((float)winPoint.X, (float)winPoint.Y);

                // With modified set, OnMouseUp saves to FDF and CaculateInkPoints uses the
                // rendered layer to apply erasing.
                modified = true;

                return FuncResule.HANDLED;
            }
            else if (toolMode == "eraser")
            {
                AddErasePoint((float)winPoint.X, (float)winPoint.Y);

                modified = true;

                return FuncResule.HANDLED;
            }

            return FuncResule.UNHANDLED;
        }
        /// <summary>
        /// Finishes a stroke begun by OnMouseDown: converts the strokes into annotations on
        /// pageIndex, saves to FDF and resets the flags. Without any mouse move modified is false,
        /// so the strokes are re-added unchanged and SaveInkToFDF writes nothing.
        /// </summary>
        public FuncResule OnMouseUp(string toolMode, System.Windows.Point winPoint, PointF docPoint, int pageIndex)
        {
            if (modified == false)
            {
                if (leftDown)
                {
                    CaculateInkPoints(pageIndex);

                    // 将批注保存到fdf文件中
                    SaveInkToFDF();

                    leftDown = false;

                    return FuncResule.HANDLED;
                }
                else
                {
                    return FuncResule.UNHANDLED;
                }
            }
            else
            {
                // A missing page resets modified but leaves leftDown and the GDI strokes as they
                // are.
                PDFPage pdfPage = GetPDFPage(pageIndex);
                if (pdfPage == null)
                {
                    logger.Error("the GetCurrentPDFPage() is null");
                    modified = false;
                    return FuncResule.HANDLED_NONE;
                }

                // With any other tool, or without a preceding mouse down, the flags are reset
                // without converting or saving.
                if (toolMode == "ink" || toolMode == "eraser")
                {
                    if (leftDown)
                    {
                        CaculateInkPoints(pageIndex);

                        // 将批注保存到fdf文件中
                        SaveInkToFDF();

                        // modified must still be true while SaveInkToFDF runs, so it is cleared
                        // only after the save.
                        modified = false;
                        leftDown = false;

                        return FuncResule.HANDLED;
                    }
                }

                modified = false;
                leftDown = false;
            }
            return FuncResule.UNHANDLED;
        }
        /// <summary>
        /// Leaving the view finishes a stroke in progress like a mouse up; OnMouseUp does not read
        /// the empty points passed here.
        /// </summary>
        public FuncResule OnMouseLeave(string toolMode, int pageIndex)
        {
            return OnMouseUp(toolMode, new System.Windows.Point(), new PointF(), pageIndex);
        }

        public void GoToPage(int pageIndex = -1)
        {
            
        }
        #endregion

        /// <summary>
        /// Discards every stroke list, including unfinished GDI strokes, converts the stored
        /// annotation paths of the pages now displayed to window coordinates again, and parks them
        /// through the Annot switch.
        /// </summary>
        public void RefreshInk()
        {
            inkLinePointLists.Clear();
            inkLineTempPointLists.Clear();
            inkPointLists.Clear();
            eraseLinePointList.Clear();
            erasePointList.Clear();

            // Reset to None so the following switch to Annot is not skipped and the rebuilt
            // strokes are parked.
            CurrentDrawMode = DrawMode.None;

            foreach (PageToDisplay ptd in pDFPageViewControlUtil.PageToDisplayInfoList)
            {
                if (annotInkPairListDic.ContainsKey(ptd.page_index))
                {
                    foreach (AnnotInkPair aip in annotInkPairListDic[ptd.page_index])
                    {
                        WinPointList wpl = ToWinPointList(ptd.page_index, aip);
                        inkLinePointLists.Add(wpl);
                    }
                }
            }

            SetDrawMode(DrawMode.Annot);
        }

        /// <summary>
        /// A negative index means the current page. Each missing step, reader document, reader page
        /// or PDF page, is logged and yields null, and the callers stop on null.
        /// </summary>
        private PDFPage GetPDFPage(int pageIndex = -1)
        {
            if (pageIndex < 0)
            {
                pageIndex = pDFPageViewControlUtil.GetCurrentPageIndex();
            }

            PDFReaderDoc pdfReader = pDFPageViewControlUtil.PDFReaderDoc;
            if (pdfReader == null)
            {
                logger.Error("the this.pDFPageViewControlUtil.PDFReaderDoc is null");
                return null;
            }

            PDFReaderPage prp = pdfReader.GetPage(pageIndex);
            if (prp == null)
            {
                logger.Error("the prd.GetPage(prd.GetCurPage()) is null");
                return null;
            }
            PDFPage pdfPage = prp.GetPDFPage();
            if (pdfPage == null)
            {
                logger.Error("the prp.GetPDFPage() is null");
                return null;
            }

            return pdfPage;
        }

        /// <summary>
        /// Turns finished GDI strokes into annotations for pageIndex. Unmodified strokes, and ink
        /// drawn without erasing, are re-added from their spline points; with no rendered layer or
        /// no ink strokes only the erase strokes are dropped, with no mode switch; otherwise each
        /// stroke is split at transparent layer pixels.
        /// </summary>
        private void CaculateInkPoints(int pageIndex)
        {
            // 每次繪製後，inkLinePointLists將會被賦值為筆跡線的原始坐標
            if (modified == false)
            {
                ReaddInkFromWinPointLists(inkLinePointLists, pageIndex);
                SetDrawMode(DrawMode.Annot);

                return;
            }

            if (inkBitmap == null)
            {
                erasePointList.Clear();
                eraseLinePointList.Clear();

                return;
            }

            if (inkLinePointLists.Count == 0)
            {
                if (inkBitmap != null)
                {
                    inkBitmap.Dispose();
                    inkBitmap = null;
                }

                erasePointList.Clear();
                eraseLinePointList.Clear();

                return;
            }

            if (eraseLinePointList.Count == 0)
            {
                if (inkBitmap != null)
                {
                    inkBitmap.Dispose();
                    inkBitmap = null;
                }

                // 此时直接用原始坐标绘制线，效果较好
                ReaddInkFromWinPointLists(inkLinePointLists, pageIndex);
                SetDrawMode(DrawMode.Annot);

                erasePointList.Clear();
                eraseLinePointList.Clear();

                return;
            }
            
            // 需要根据擦除图层的实际效果，分段
            List<WinPointList> lineWPLists = new List<WinPointList>();

            WinPointList wplTemp = null;

            int halfWidth = inkBitmap.Width / 2;
            if (pDFPageViewControlUtil.PageToDisplayInfoList.Count == 2 && pageIndex > pDFPageViewControlUtil.PageToDisplayInfoList[0].page_index)
            {
                halfWidth = inkBitmap.Width;
            }

            // Example: a stroke whose points 1–10 lie on ink, 11–14 on transparent pixels and
            // 15–20 on ink becomes two strokes, 1–10 and 15–20, each keeping the original color
            // and width; points outside the layer are skipped without ending the current segment.
            foreach (WinPointList wpl in inkLinePointLists)
            {
                wplTemp = null;

                foreach (System.Drawing.PointF pf in wpl.PointList)
                {
                    // Points round to the nearest pixel by adding 0.5 before truncation, so 99.6
                    // maps to pixel 100, and a point rounding to the width or height lies outside
                    // the layer.
                    if (pf.X < 0 || pf.Y < 0 || (int)(pf.X + 0.5) >= inkBitmap.Width || (int)(pf.Y + 0.5) >= inkBitmap.Height)
                    {
                        continue;
                    }

                    System.Drawing.Color pixColor = inkBitmap.GetPixel((int)(pf.X + 0.5), (int)(pf.Y + 0.5));
                    // Only alpha is compared, so any fully transparent pixel ends the segment,
                    // whether erased or never inked.
                    if (System.Drawing.Color.Transparent.A == pixColor.A)
                    {
                        // 透明，当前线终止
                        wplTemp = null;
                        continue;
                    }
                    if (wplTemp == null)
                    {
                        // 线的起始点为第一个节点。
                        wplTemp = new WinPointList();
                        wplTemp.PencilWidth = wpl.PencilWidth;
                        wplTemp.PencilColor = wpl.PencilColor;
                        wplTemp.PointList = new List<System.Drawing.PointF>();
                        wplTemp.PointList.Add(pf);

                        lineWPLists.Add(wplTemp);
                    }
                    else
                    {
                        wplTemp.PointList.Add(pf);
                    }
                }
            }

            // The split strokes replace the drawn list before the mode switch parks them, so the
            // next GDI session starts from the erased result.
            inkLinePointLists = lineWPLists;
            ReaddInkFromWinPointLists(lineWPLists, pageIndex);
            SetDrawMode(DrawMode.Annot);
            
            inkBitmap.Dispose();
            inkBitmap = null;

            erasePointList.Clear();
            eraseLinePointList.Clear();
        }

        /// <summary>
        /// 设置绘制批注的模式
        /// </summary>
        private void SetDrawMode(DrawMode dm)
        {
            // Switching to Annot moves the drawn strokes into the parked list and any other mode
            // moves them back; without this early return a second Annot switch would overwrite the
            // parked strokes with an empty list.
            if (CurrentDrawMode == dm)
            {
                return;
            }

            CurrentDrawMode = dm;

            // 模式切换。将暂存的线与绘制的线互换
            if (dm == DrawMode.Annot)
            {
                inkLineTempPointLists.Clear();
                // Only references move, so the same WinPointList objects pass between the two
                // lists.
                inkLineTempPointLists.AddRange(inkLinePointLists.ToArray());
                inkLinePointLists.Clear();
            }
            else
            {
                inkLinePointLists.Clear();
                inkLinePointLists.AddRange(inkLineTempPointLists.ToArray());
                inkLineTempPointLists.Clear();
            }

            Console.WriteLine(string.Format("inkLinePointLists count:{0};inkLineTempPointLists count:{1}", inkLinePointLists.Count, inkLineTempPointLists.Count));
        }

        #region 对via的涂鸦操作

        /// <summary>
        /// Adds an empty raw list and an empty drawn stroke, so the last-entry indexing in
        /// AddInkPoint addresses this new pair.
        /// </summary>
        private void NewInkPointList()
        {
            inkPointLists.Add(new List<System.Drawing.PointF>());

            WinPointList wpl = new WinPointList();
            wpl.PointList = new List<System.Drawing.PointF>();
            wpl.PencilColor = this.pencilColor;
            wpl.PencilWidth = this.pencilWidth;

            inkLinePointLists.Add(wpl);
        }
        /// <summary>
        /// Same pairing for eraser strokes; the stored transparent color and width are not read by
        /// Render, which builds its own pen.
        /// </summary>
        private void NewErasePointList()
        {
            erasePointList.Add(new List<System.Drawing.PointF>());

            WinPointList wpl = new WinPointList();
            wpl.PointList = new List<System.Drawing.PointF>();
            wpl.PencilColor = System.Drawing.Color.Transparent;
            wpl.PencilWidth = this.eraserWidth;

            eraseLinePointList.Add(wpl);
        }
        /// <summary>
        /// Scales the window point by GraphicContext.DPIRatio, appends it to the raw list and, from
        /// two raw points on, replaces the drawn points with the spline through all of them; with a
        /// ratio of 1.5 a pointer at (100, 40) is stored as (150, 60).
        /// </summary>
        private void AddInkPoint(float x, float y)
        {
            x = x * GraphicContext.DPIRatio;
            y = y * GraphicContext.DPIRatio;

            inkPointLists[inkPointLists.Count - 1].Add(new System.Drawing.PointF(x, y));
            // A single raw point leaves the drawn stroke empty, so Render skips it and no
            // annotation is made from it.
            if (inkPointLists[inkPointLists.Count - 1].Count > 1)
            {
                inkLinePointLists[inkLinePointLists.Count - 1].PointList.Clear();
                inkLinePointLists[inkLinePointLists.Count - 1].PointList.AddRange(Spline.CardinalSpline(inkPointLists[inkPointLists.Count - 1].ToArray(), curvePointCount));
            }
        }
        /// <summary>
        /// Same scaling and spline smoothing, applied to the current eraser stroke.
        /// </summary>
        private void AddErasePoint(float x, float y)
        {
            x = x * GraphicContext.DPIRatio;
            y = y * GraphicContext.DPIRatio;

            erasePointList[erasePointList.Count - 1].Add(new System.Drawing.PointF(x, y));
            if (erasePointList[erasePointList.Count - 1].Count > 1)
            {
                eraseLinePointList[eraseLinePointList.Count - 1].PointList.Clear();
                eraseLinePointList[eraseLinePointList.Count - 1].PointList.AddRange(Spline.CardinalSpline(erasePointList[erasePointList.Count - 1].ToArray(), curvePointCount));
            }
        }

        #endregion

        #region Annot操作

        /// <summary>
        /// 将PointF类型的线坐标数组添加为批注，保存到pdf对象中
        /// </summary>
        /// <param name="iplists">具体每一页的点坐标数组</param>
        private void ReaddInkFromWinPointLists(List<WinPointList> iplists)
        {
            PDFPage pdfPage = GetPDFPage();
            if (pdfPage == null)
            {
                return;
            }

            // Works on the current page index rather than a passed one; strokes with fewer than
            // two points are taken out of iplists after the loop.
            int curPageIndex = pDFPageViewControlUtil.GetCurrentPageIndex();
            if (!annotInkPairListDic.ContainsKey(curPageIndex))
            {
                annotInkPairListDic[curPageIndex] = new List<AnnotInkPair>();
            }
            else
            {
                DisposeAnnotInkPairList(annotInkPairListDic[curPageIndex]);

                annotInkPairListDic[curPageIndex].Clear();
            }
            
            // The dictionary list was just cleared, so this call returns at its empty-list check
            // without touching the page.
            RemoveInkAnnots();

            List<WinPointList> removeList = new List<WinPointList>();

            foreach (WinPointList wpl in iplists)
            {
                if (wpl.PointList.Count <= 1)
                {
                    removeList.Add(wpl);
                    continue;
                }

                annotInkPairListDic[curPageIndex].Add(new AnnotInkPair());

                Path path = new Path();
                annotInkPairListDic[curPageIndex][annotInkPairListDic[curPageIndex].Count - 1].Path = path;

                foreach (System.Drawing.PointF pf in wpl.PointList)
                {
                    // Same conversion back to window pixels as in the overload taking a page
                    // index.
                    System.Drawing.Point point = new System.Drawing.Point((int)(pf.X / GraphicContext.DPIRatio), (int)((pf.Y + 1) / GraphicContext.DPIRatio + 1));
                    PointF docPoint = new PointF();
                    if (!pDFPageViewControlUtil.WindowToDoc(pDFPageViewControlUtil.CurrentPageIndex, point, ref docPoint))
                    {
                        // 超出显示窗口
                        continue;
                    }

                    if (path.GetPointCount() <= 0)
                    {
                        path.MoveTo(docPoint);
                    }
                    else
                    {
                        path.LineTo(docPoint);
                    }
                }

                AddInk(pdfPage, annotInkPairListDic[curPageIndex][annotInkPairListDic[curPageIndex].Count - 1], wpl.PencilColor.ToArgb(), wpl.PencilWidth);
            }

            foreach (WinPointList wpl in removeList)
            {
                iplists.Remove(wpl);
            }
        }
        /// <summary>
        /// Rebuilds pageIndex's annotations: disposes and clears the page's stored pairs, then, for
        /// each stroke with two or more points that starts inside this page's area, converts its
        /// points to page space and adds an ink annotation.
        /// </summary>
        private void ReaddInkFromWinPointLists(List<WinPointList> iplists, int pageIndex)
        {
            PDFPage pdfPage = GetPDFPage(pageIndex);
            if (pdfPage == null)
            {
                return;
            }

            if (!annotInkPairListDic.ContainsKey(pageIndex))
            {
                annotInkPairListDic[pageIndex] = new List<AnnotInkPair>();
            }
            else
            {
                DisposeAnnotInkPairList(annotInkPairListDic[pageIndex]);

                annotInkPairListDic[pageIndex].Clear();
            }

            // The list was just cleared, so this returns at its empty-list check; the page's
            // earlier ink annotations were removed by OnMouseDown before drawing began.
            RemoveInkAnnots(pageIndex);

            List<WinPointList> removeList = new List<WinPointList>();

            foreach (WinPointList wpl in iplists)
            {
                // Without two displayed pages the whole client width counts as this page and no
                // stroke is filtered by position.
                int pageStart = 0;
                int pageEnd = pDFPageViewControlUtil.ClientWidth;

                if (wpl.PointList.Count <= 1)
                {
                    removeList.Add(wpl);
                    continue;
                }
                // With two pages, the later page spans from the second page's scroll_bar_x to
                // ClientWidth, the first from 0 to ClientWidth / 2; with ClientWidth 1600 and
                // scroll_bar_x 820, a first point at x 900 belongs to the later page and one at
                // 500 to the first.
                if (pDFPageViewControlUtil.PageToDisplayInfoList.Count > 1)
                {
                    if (pageIndex > pDFPageViewControlUtil.PageToDisplayInfoList[0].page_index)
                    {
                        pageStart = pDFPageViewControlUtil.PageToDisplayInfoList[1].scroll_bar_x;
                    }
                    else
                    {
                        pageEnd = pDFPageViewControlUtil.ClientWidth / 2;
                    }

                    // 过滤掉不在当前页的批注
                    if (wpl.PointList[0].X <= pageStart || wpl.PointList[0].X >= pageEnd)
                    {
                        removeList.Add(wpl);
                        continue;
                    }
                }

                annotInkPairListDic[pageIndex].Add(new AnnotInkPair());

                Path path = new Path();
                annotInkPairListDic[pageIndex][annotInkPairListDic[pageIndex].Count - 1].Path = path;

                foreach (System.Drawing.PointF pf in wpl.PointList)
                {
                    // Points are scaled back by dividing by DPIRatio and truncating, with y offset
                    // by 1 before and after the division; with ratio 1.5, (150, 60) becomes window
                    // point (100, 41).
                    System.Drawing.Point point = new System.Drawing.Point((int)(pf.X / GraphicContext.DPIRatio), (int)((pf.Y + 1) / GraphicContext.DPIRatio + 1));
                    PointF docPoint = new PointF();
                    if (!pDFPageViewControlUtil.WindowToDoc(pageIndex, point, ref docPoint))
                    {
                        // 超出本页
                        continue;
                    }

                    // The first point that converts starts the path and the rest extend it, so
                    // skipped leading points move the start to the next mapped point.
                    if (path.GetPointCount() <= 0)
                    {
                        path.MoveTo(docPoint);
                    }
                    else
                    {
                        path.LineTo(docPoint);
                    }
                }

                // The color is passed as an ARGB integer, which ToWinPointList turns back into a
                // Color with FromArgb.
                AddInk(pdfPage, annotInkPairListDic[pageIndex][annotInkPairListDic[pageIndex].Count - 1], wpl.PencilColor.ToArgb(), wpl.PencilWidth);
            }
        }

        /// <summary>
        /// Adds an ink annotation with an empty rectangle, sets border color, width (6 when -1) and
        /// solid style, writes the path as its ink list, and stores annotation and ink in aip; a
        /// null argument or short path returns early, leaving aip's annotation unset.
        /// </summary>
        private void AddInk(PDFPage pdfPage, AnnotInkPair aip, int color = -1, float width = -1.0f)
        {
            if (pdfPage == null || aip == null || aip.Path == null)
            {
                return;
            }
            if (aip.Path.GetPointCount() <= 1)
            {
                // 批注至少要两个点才可添加，否则界面崩溃
                return;
            }

            // 选种参数获得添加ink annot 时，边框是描边，而原来的ink annot是偏移的。

            Annot annot = pdfPage.AddAnnot(Annot.Type.e_Ink, new RectF(0.0f, 0.0f, 0.0f, 0.0f));

            BorderInfo bi = new BorderInfo();
            annot.SetBorderColor(color);

            if (width != -1)
            {
                bi.width = width;
            }
            else
            {
                bi.width = 6;
            }

            bi.style = BorderInfo.Style.e_Solid;
            annot.SetBorderInfo(bi);

            Ink pdfInk = new Ink(annot);

            pdfInk.SetInkList(aip.Path);
            // The appearance is regenerated from the ink list and border set above, so this call
            // comes after them.
            pdfInk.ResetAppearanceStream();

            aip.PDFAnnot = annot;
            aip.PDFInk = pdfInk;
        }

        /// <summary>
        /// Returns false only when the page cannot be fetched or an exception is caught. With no
        /// stored pairs for the page it returns true without touching the page; otherwise it
        /// disposes and clears those pairs, then removes every ink annotation from the page.
        /// </summary>
        private bool RemoveInkAnnots(int pageIndex = -1)
        {
            try
            {
                PDFPage pdfPage = GetPDFPage(pageIndex);
                if (pdfPage == null)
                {
                    return false;
                }

                if (pageIndex < 0)
                {
                    pageIndex = pDFPageViewControlUtil.GetCurrentPageIndex();
                }

                bool removed = false;

                lock(annotInkPairListDic)
                {
                    if (!annotInkPairListDic.ContainsKey(pageIndex) || annotInkPairListDic[pageIndex].Count <= 0)
                    {
                        return true;
                    }

                    DisposeAnnotInkPairList(annotInkPairListDic[pageIndex]);
                    removed = true;

                    // 这里要释放，否则会内存溢出
                    annotInkPairListDic[pageIndex].Clear();   
                }

                // 清除当前 PDF 对象中当前显示页面上的批注
                int annotcount = pdfPage.GetAnnotCount();
                // Ink annotations are collected first and removed afterwards, so removal does not
                // shift indexes the loop has yet to visit.
                List<Annot> annots = new List<Annot>();
                for (int j = 0; j < annotcount; ++j)
                {
                    Annot annot = pdfPage.GetAnnot(j);
                    if (annot.IsEmpty())
                    {
                        annot.Dispose();
                        continue;
                    }
                    if (annot.GetType() != Annot.Type.e_Ink)
                    {
                        annot.Dispose();
                        continue;
                    }

                    annots.Add(annot);
                }
                foreach(Annot annot in annots)
                {
                    pdfPage.RemoveAnnot(annot);
                    // 内存溢出
                    annot.Dispose();

                    removed = true;
                }

                return removed;
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Imports every annotation in the user's FDF file into the open document, not only ink; a
        /// missing file is logged as info, and exceptions are logged without being rethrown.
        /// </summary>
        private void LoadInkFromFDF()
        {
            if (pDFPageViewControlUtil.PDFReaderDoc == null)
            {
                return;
            }

            try
            {
                PDFDoc pdfDoc = pDFPageViewControlUtil.PDFReaderDoc.GetPDFDocument();

                string fdfPath = Util.GetFDFilePath(System.IO.Path.GetDirectoryName(pDFPageViewControlUtil.FileName), this.Username, this.UserId);
                if (System.IO.File.Exists(fdfPath) == false)
                {
                    logger.Info(fdfPath + " does not exist");
                    return;
                }

                FDFDoc fdfDoc = new FDFDoc(fdfPath);

                pdfDoc.ImportFromFDF(fdfDoc, (int)PDFDoc.DataType.e_Annots, new Range());
                fdfDoc.Dispose();
            }
            catch (Exception ex)
            {
                logger.Error("LoadInkFromFDF exception" + ex.Message);
            }
        }
        /// <summary>
        /// 将批注保存到fdf文件中，然后与文件关联
        /// </summary>
        private void SaveInkToFDF()
        {
            // Callers that need a write keep modified true until this has run.
            if (modified == false)
            {
                return;
            }

            if (pDFPageViewControlUtil.PDFReaderDoc == null)
            {
                return;
            }

            try
            {
                // 保存批注需要下面的步骤
                PDFDoc pdfDoc = pDFPageViewControlUtil.PDFReaderDoc.GetPDFDocument();
                FDFDoc fdfdoc = new FDFDoc(FDFDoc.Type.e_FDF);  // 这个枚举可以保存.fdf,.xfdf,xml_fdf等文件，本例只保存fdf文件

                // Exports the annotations of every page in the dictionary, displayed or not; pairs
                // where AddInk returned early have no annotation and are left out.
                foreach(KeyValuePair<int, List<AnnotInkPair>> kv in annotInkPairListDic)
                {
                    foreach(AnnotInkPair aip in kv.Value)
                    {
                        if(aip.PDFAnnot != null)
                        {
                            pdfDoc.ExportAnnotToFDF(aip.PDFAnnot, fdfdoc);
                        }
                    }
                }

                // 直接保存到过滤文件的文件
                string destPath = Util.GetFDFilePath(System.IO.Path.GetDirectoryName(pDFPageViewControlUtil.FileName), this.Username, this.UserId);
                // An existing file is deleted first, so the saved file holds only this export.
                if (System.IO.File.Exists(destPath))
                {
                    System.IO.File.Delete(destPath);
                }
                fdfdoc.SaveAs(destPath);
                fdfdoc.Dispose();
            }
            catch (Exception ex)
            {
                logger.Error("SaveInkToFDF exception" + ex.Message);
            }
        }

        /// <summary>
        /// Disposes each pair's path, annotation and ink but leaves the entries in the list, so
        /// callers clear it afterwards; an exception is logged and the loop continues with the next
        /// pair, skipping the rest of the failing one.
        /// </summary>
        private void DisposeAnnotInkPairList(List<AnnotInkPair> aiplist)
        {
            if (aiplist == null || aiplist.Count == 0)
            {
                return;
            }

            foreach(AnnotInkPair aip in aiplist)
            {
                if (aip != null)
                {
                    try
                    {
                        if (aip.Path != null)
                        {
                            aip.Path.Dispose();
                        }
                        if (aip.PDFAnnot != null)
                        {
                            aip.PDFAnnot.Dispose();
                        }
                        if (aip.PDFInk != null)
                        {
                            aip.PDFInk.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("DisposeAnnotInkPairList" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a window stroke from an annotation's path, taking width and color from its
        /// border; returns null when path or annotation is missing, and drops points DocToWindow
        /// cannot map for pageIndex, so the stroke may have fewer points than the path.
        /// </summary>
        private WinPointList ToWinPointList(int pageIndex, AnnotInkPair aip)
        {
            if (aip.Path == null || aip.PDFAnnot == null)
            {
                return null;
            }

            WinPointList wpl = new WinPointList();
            wpl.PencilWidth = aip.PDFAnnot.GetBorderInfo().width;
            wpl.PencilColor = System.Drawing.Color.FromArgb(aip.PDFAnnot.GetBorderColor());

            wpl.PointList = new List<System.Drawing.PointF>();

            int pointCount = aip.Path.GetPointCount();
            for (int i = 0; i < pointCount; i++)
            {
                PointF pt = aip.Path.GetPoint(i);
                System.Drawing.Point viewPoint = new System.Drawing.Point();
                // 从pdf应用批注的起始坐标转换成窗口中显示的坐标，保存到WinPointList中
                // 然后再RenderTarget的脏区特性，会继续绘制
                if (pDFPageViewControlUtil.DocToWindow(pageIndex, pt, ref viewPoint))
                {
                    wpl.PointList.Add(new System.Drawing.PointF(viewPoint.X, viewPoint.Y));
                }
            }

            return wpl;
        }

        #endregion
    }
}
