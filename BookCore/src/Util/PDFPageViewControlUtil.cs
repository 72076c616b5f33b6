/*
 * Displays a PDF through the Foxit SDK. It opens a file using a password derived from its name,
 * fits the zoom to the page height, and lays the current page (or a two-page spread) out in
 * PageToDisplayInfoList. It renders those pages into a bitmap the size of the client area,
 * converts points and rectangles between window and page space, and places icon-style screen
 * annotations backed by the AnnotInfoUtil store. The expected order is OpenPDF, then
 * CalculateZoomFactor once client_rect and DPIRatio are known, then GoToPage or SetVisiblePage.
 * Every layout rebuild releases the old page annotations and reloads them for the new visible
 * pages.
 */
using BookCore.Entity;
using BookCore.PDF;
using PelbeLixContext;
using foxit.common;
using foxit.common.fxcrt;
using foxit.pdf;
using foxit.pdf.annots;
using foxit.pdf.objects;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using Util;
using PointF = foxit.common.fxcrt.PointF;

namespace BookCore.Util
{
    public class PDFPageViewControlUtil
    {
        /// <summary>
        /// Path of the open document; OpenPDF compares against it so reopening the same loaded file
        /// does nothing.
        /// </summary>
        private string fileName = "";
        /// <summary>
        /// Fit-to-height zoom computed by CalculateZoomFactor, or -1 before that. ZoomOut never
        /// goes below it, GoToPage restores it, and SetVisiblePage ignores drag offsets while the
        /// zoom equals it.
        /// </summary>
        private float originZoomFactor = -1f;
        /// <summary>
        /// Current zoom, multiplied with page sizes in points to give device-pixel sizes; -1 until
        /// CalculateZoomFactor runs.
        /// </summary>
        private float zoom_factor_ = -1f;
        public float ZoomFactor { get { return zoom_factor_; } private set { zoom_factor_ = value; } }
        private string platform = "";
        /// <summary>
        /// "pdf_reader" makes GetBookOrCurPageRealHeight return the whole document's height; any
        /// other value returns the current page's height.
        /// </summary>
        private string readingMode = "book_reader";
        /// <summary>
        /// Page indices whose annotations are already loaded; LoadAnnotByPageIndex skips these
        /// unless forced, and ReleasePageResource removes an index again.
        /// </summary>
        private List<int> annotLoadedIndex = new List<int>();
        private static Logger logger = LogManager.GetLogger(typeof(PDFPageViewControlUtil).FullName);
        /// <summary>
        /// Each screen annotation currently on a loaded page, paired with its AnnotInfo. Pairs
        /// added by AddAnnotWithoutRePaint go to the front. Lookups by id or unique ID run over
        /// this list.
        /// </summary>
        private List<AnnotScreenPair> annotScreenPairList = new List<AnnotScreenPair>();
        /// <summary>
        /// Layout of the visible pages: one entry per page with its index and top-left corner in
        /// device pixels. SetVisiblePage rebuilds it, and the coordinate conversions return false
        /// or null while it is empty.
        /// </summary>
        private List<PageToDisplay> pagetodisplay_info_list_ = new List<PageToDisplay>();
        /// <summary>
        /// Icon bitmaps keyed by annotation type; AddAnnotWithoutRePaint refuses types missing
        /// here, and the first definition of a type wins.
        /// </summary>
        private Dictionary<string, AnnotBitmap> annotDefDic = new Dictionary<string, AnnotBitmap>();
        public List<AnnotScreenPair> AnnotScreenPairList
        {
            get { return annotScreenPairList; }
            set { annotScreenPairList = value; }
        }
        public List<PageToDisplay> PageToDisplayInfoList { get { return pagetodisplay_info_list_; } set { pagetodisplay_info_list_ = value; } }
        public Dictionary<string, AnnotBitmap> AnnotDefDic { get { return annotDefDic; } set { annotDefDic = value; } }
        public string Platform { get { return platform; } set { platform = value; } }
        /// <summary>
        /// Invoked at the end of every SetVisiblePage, after the annotations for the new layout are
        /// loaded.
        /// </summary>
        public Action ActRefreshInk = null;
        private List<Catalog> catalogs;
        private List<Bookmark> bookmarks;
        /// <summary>
        /// Base icon size; GetAnnotIconWidth scales it to 33 × 0.55 = 18.15 page units.
        /// </summary>
        static readonly int _imageWidth = 33;
        /// <summary>
        /// LoadAnnotByPageIndex reads these flags: isHideAnnot for product annotations,
        /// isHideSelfAnnot for the "pc" resource types, and isHideMarkAnnot for the "pc" Mark type.
        /// </summary>
        public bool isHideAnnot;
        public bool isHideSelfAnnot;
        public bool isHideMarkAnnot;
        #region properties

        //required
        private PDFReaderDoc pDFReaderDoc; // pdf document pointer
        public PDFReaderDoc PDFReaderDoc
        {
            get { return pDFReaderDoc; }
            set { pDFReaderDoc = value; }
        }
        /// <summary>
        /// Stays e_Rotation0 in this class. The 90/270 branches below swap page width and height to
        /// get the displayed size.
        /// </summary>
        private Rotation page_rotation_ = Rotation.e_Rotation0;

        // required
        private int current_page_index_ = 0;// current page index
        public int CurrentPageIndex
        {
            get { return current_page_index_; }
            private set { current_page_index_ = value; }
        }
        /// <summary>
        /// GoToPage records the index it is leaving here and sets nextPreClicked.
        /// </summary>
        private int prePageIndex = -1;
        private bool nextPreClicked = false;

        //optional scroll in continuous mode
        private float extendHeight = 0; // real extend height
        public float PdfTop
        {
            get { return pdfTop; }
            set { pdfTop = value; }
        }
        public float PdfLeft
        {
            get { return pdfLeft; }
            set { pdfLeft = value; }
        }
        /// <summary>
        /// Offsets that PDFToDoc adds (plus one) to incoming coordinates; the default of -1 makes
        /// that shift zero.
        /// </summary>
        private float pdfTop = -1;
        private float pdfLeft = -1;
        /// <summary>
        /// GoToPage resets all four scroll values to zero; ZoomOut resets the vertical pair when it
        /// clamps to the fit zoom.
        /// </summary>
        private float scroll_y_temp = 0; // scrollbar y offset before tracking
        private float scroll_y = 0; // current scrollbar y offset
        private float scroll_x_temp = 0; // scrollbar x offset before tracking
        private float scroll_x = 0; // current scrollbar x offset
        /// <summary>
        /// Passed to UpdatePDFPages when a file opens; a zero value only logs a warning.
        /// </summary>
        private int dpiX = 0; // Horizontal dpi of devices
        private int dpiY = 0; // Vertical dpi of devices
        /// <summary>
        /// Kept in logical units; ClientWidth and ClientHeight scale it by DPIRatio into device
        /// pixels.
        /// </summary>
        private RectangleF client_rect = new RectangleF(); // display rect of the document
        public RectangleF ClientRectangle { get { return client_rect; } set { client_rect = value; } }
        public float ScrollYTemp { get { return scroll_y_temp; } set { scroll_y_temp = value; } }
        public float ScrollY { get { return scroll_y; } set { scroll_y = value; } }
        public float ScrollXTemp { get { return scroll_x_temp; } set { scroll_x_temp = value; } }
        public float ScrollX { get { return scroll_x; } set { scroll_x = value; } }
        public int DpiX { get { return dpiX; } set { dpiX = value; } }
        public int DpiY { get { return dpiY; } set { dpiY = value; } }
        public string FileName { get { return fileName; } set { fileName = value; } }
        public string ReadingMode { get { return readingMode; } set { readingMode = value; } }
        private PageMode curPageMode = PageMode.DoublePage;
        public PageMode CurPageMode
        {
            get { return curPageMode; }
            set { curPageMode = value; }
        }
        /// <summary>
        /// Number of pages a spread advances. It is 2 in double-page mode except at index 0, which
        /// is shown alone; e.g. at index 1 in double-page mode the step is 2, so the next spread
        /// starts at 3.
        /// </summary>
        public int PageStep
        {
            get
            {
                // 对白皮书封面做特殊处理
                if (CurPageMode == PageMode.DoublePage && CurrentPageIndex != 0)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
        }
        /// <summary>
        /// Client width in device pixels, truncated; e.g. 800 logical units at DPIRatio 1.5 give
        /// 1200.
        /// </summary>
        public int ClientWidth
        {
            get
            {
                return (int)(client_rect.Width * GraphicContext.DPIRatio);
            }
        }
        public int ClientHeight
        {
            get
            {
                return (int)(client_rect.Height * GraphicContext.DPIRatio);
            }
        }

        /// <summary>
        /// Colour that GetPageBitmapNew clears the client bitmap to before drawing pages.
        /// </summary>
        public static Color document_background_color = Color.FromArgb(0xFF, 0xB2, 0xC8, 0xBB);
        #endregion
        /// <summary>
        /// Returns a client-sized device-pixel bitmap showing every visible page at the current
        /// zoom and layout position, or null with no document. Pages outside the client area are
        /// skipped inside RenderPageByGE. The caller owns the returned bitmap.
        /// </summary>
        public Bitmap GetPageBitmapNew()
        {
            PDFReaderDoc reader = this.PDFReaderDoc;
            if (reader == null)
            {
                return null;
            }

            Bitmap map = new Bitmap(ClientWidth, ClientHeight);
            Graphics graphics = Graphics.FromImage(map);
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.PixelOffsetMode = PixelOffsetMode.HighSpeed;
            graphics.Clear(document_background_color);


            float imageWidth = 0f;
            float imageHeight = 0f;

            foreach (PageToDisplay info in this.PageToDisplayInfoList)
            {
                PDFReaderPage page = reader.GetPage(info.page_index);
                imageWidth = page.GetPageWidth() * this.ZoomFactor;
                imageHeight = page.GetPageHeight() * this.ZoomFactor;

                // Sizes here are unrotated width × zoom and height × zoom, cast to int.
                this.RenderPageByGE(graphics, info.page_index, (int)imageWidth, (int)imageHeight, info.scroll_bar_x, info.scroll_bar_y,false);
            }
            graphics.Dispose();
            return map;
        }

        /// <summary>
        /// Draws the part of one page that falls inside the client area, unless printing. The page
        /// rectangle at (cx, cy) is intersected with the client range. Negative cx or cy become
        /// offsets so the SDK renders only the on-screen portion; e.g. cx = -50 with width 600 in a
        /// 1200-wide client clips to (0, cy, 550, …) and passes xOffset -50.
        /// </summary>
        public void RenderPageByGE(Graphics graphics, int index, int width, int height, int cx, int cy,bool is_for_print = false)
        {
           
            PDFReaderDoc reader = this.PDFReaderDoc;
            Rotation rotation = page_rotation_;
            bool renderForm = reader.IsDynamicXFA();
            Rectangle rectangle = new Rectangle(cx, cy, width, height);
            // When printing, the full page rectangle is drawn with no clipping and no early exit.
            if (!is_for_print)
            {
                Rectangle clientRange = new Rectangle((int)this.ClientRectangle.X, (int)this.ClientRectangle.Y, this.ClientWidth, this.ClientHeight);
                if (rectangle.IntersectsWith(clientRange))
                {
                    rectangle.Intersect(clientRange);
                }
                else
                {
                    return;
                }
            }
            int xOffset = cx < 0 ? cx : 0;
            int yOffset = cy < 0 ? cy : 0;
            PDFReaderPage page = reader.GetPage(index);
            // The buffer is rendered at the clipped size; it is drawn into the clipped rectangle
            // and then disposed.
            Bitmap imageTemp = page.GetRenderPageBuffer(reader, rectangle.Width, rectangle.Height, xOffset, yOffset, width, height, rotation, renderForm);
            if (imageTemp != null)
            {
                graphics.DrawImage(imageTemp, rectangle);
                imageTemp.Dispose();
            }
        }

        /// <summary>
        /// Returns the first visible page's rectangle in device pixels, clipped to the client area
        /// when they overlap and unclipped otherwise; an empty rectangle when no page is visible.
        /// For 90/270 rotation, width and height swap.
        /// </summary>
        public Rectangle GetPageRect()
        {
            PDFReaderDoc reader = this.PDFReaderDoc;
            Rotation rotate = page_rotation_;
            float zoom_factor = ZoomFactor;
            foreach (PageToDisplay info in this.PageToDisplayInfoList)
            {
                PDFReaderPage page = reader.GetPage(info.page_index);
                float imageHeight = 0f;
                float imageWidth = 0f;
                if (rotate == Rotation.e_Rotation0 || rotate == Rotation.e_Rotation180)
                {
                    imageHeight = page.GetPageHeight() * zoom_factor;
                    imageWidth = page.GetPageWidth() * zoom_factor;
                }
                else
                {
                    imageHeight = page.GetPageWidth() * zoom_factor;
                    imageWidth = page.GetPageHeight() * zoom_factor;
                }
                Rectangle pageRect = new Rectangle(info.scroll_bar_x, info.scroll_bar_y, (int)imageWidth, (int)imageHeight);
                // The page is laid out in device pixels, so the client range is too (ClientWidth and
                // ClientHeight), as RenderPageByGE clips it.
                Rectangle clientRange = new Rectangle((int)ClientRectangle.X, (int)ClientRectangle.Y, ClientWidth, ClientHeight);
                if (pageRect.IntersectsWith(clientRange))
                {
                    pageRect.Intersect(clientRange);
                }
                return pageRect;
            }
            return new Rectangle(0, 0, 0, 0);
        }

        /// <summary>
        /// Builds the page-to-device matrix for page_index from its layout position and zoomed
        /// size, using the XFA page for dynamic XFA documents. If the page is not in the layout, a
        /// default-constructed Matrix2D is returned.
        /// </summary>
        public Matrix2D GetPageMatrix(int page_index)
        {
            Matrix2D matrix = new Matrix2D();

            if (this.PageToDisplayInfoList.Count > 0)
            {
                PDFReaderDoc reader = this.PDFReaderDoc;
                float zoom_factor = ZoomFactor;
                Rotation rotate = page_rotation_;
                foreach (PageToDisplay info in this.PageToDisplayInfoList)
                {
                    PDFReaderPage page = PDFReaderDoc.GetPage(info.page_index);
                    if (page.GetPageIndex() == page_index)
                    {
                        float imageWidth = 0f;
                        float imageHeight = 0f;
                        if (rotate == Rotation.e_Rotation0 || rotate == Rotation.e_Rotation180)
                        {
                            imageHeight = page.GetPageHeight() * zoom_factor;
                            imageWidth = page.GetPageWidth() * zoom_factor;
                        }
                        else
                        {
                            imageHeight = page.GetPageWidth() * zoom_factor;
                            imageWidth = page.GetPageHeight() * zoom_factor;
                        }

                        if (reader.IsDynamicXFA())
                        {
                            matrix = page.GetXFAPage().GetDisplayMatrix(info.scroll_bar_x, info.scroll_bar_y, (int)imageWidth, (int)imageHeight, rotate);
                        }
                        else
                        {
                            matrix = page.GetPDFPage().GetDisplayMatrix(info.scroll_bar_x, info.scroll_bar_y, (int)imageWidth, (int)imageHeight, rotate);
                        }

                        return matrix;
                    }
                }

            }

            return matrix;
        }

        /// <summary>
        /// Hit-tests a point given in logical units. Each page rectangle is divided by DPIRatio
        /// before the test (e.g. scroll_bar_x 300 at ratio 1.5 becomes 200). The first containing
        /// page in layout order wins; null if none.
        /// </summary>
        public PDFReaderPage GetPage(Point point)
        {
            if (this.PageToDisplayInfoList.Count > 0)
            {
                PDFReaderDoc reader = this.PDFReaderDoc;
                float zoom_factor = ZoomFactor;
                Rotation rotate = page_rotation_;
                foreach (PageToDisplay info in this.PageToDisplayInfoList)
                {
                    PDFReaderPage page = reader.GetPage(info.page_index);
                    float imageWidth = 0f;
                    float imageHeight = 0f;
                    if (rotate == Rotation.e_Rotation0 || rotate == Rotation.e_Rotation180)
                    {
                        imageHeight = page.GetPageHeight() * zoom_factor;
                        imageWidth = page.GetPageWidth() * zoom_factor;
                    }
                    else
                    {
                        imageHeight = page.GetPageWidth() * zoom_factor;
                        imageWidth = page.GetPageHeight() * zoom_factor;
                    }

                    var pageRect = new Rectangle((int)(info.scroll_bar_x / PelbeLixContext.GraphicContext.DPIRatio),
                        (int)(info.scroll_bar_y / PelbeLixContext.GraphicContext.DPIRatio),
                        (int)(imageWidth / PelbeLixContext.GraphicContext.DPIRatio),
                        (int)(imageHeight / PelbeLixContext.GraphicContext.DPIRatio));
                    if (pageRect.Contains(point))
                    {
                        return page;
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Clamps the index into 0 … count-1 instead of failing, so an out-of-range index reads the
        /// first or last page; null only without a document.
        /// </summary>
        public PDFReaderPage GetPage(int pageIndex)
        {
            if (PDFReaderDoc == null)
            {
                return null;
            }
            if (pageIndex < 0)
            {
                pageIndex = 0;
            }
            else if (pageIndex >= GetPageCount())
            {
                pageIndex = GetPageCount() - 1;
            }
            return PDFReaderDoc.GetPage(pageIndex);
        }

        public int GetPageCount()
        {
            if (PDFReaderDoc != null)
            {
                return PDFReaderDoc.GetPageCount();
            }

            return 0;
        }

        public PDFReaderPage GetCurrentPage()
        {
            return GetPage(current_page_index_);
        }

        /// <summary>
        /// True when the page index has an entry in the current layout.
        /// </summary>
        public bool IsVisiblePage(int index)
        {
            int idx = PageToDisplayInfoList.FindIndex((a) => { return a.page_index == index; });
            if (idx < 0)
            {
                return false;
            }
            return true;
        }

        public int GetPageSpace()
        {
            if (PDFReaderDoc == null)
            {
                return 0;
            }

            return PDFReaderDoc.GetPageSpace();
        }

        /// <summary>
        /// Pushes CurrentPageIndex to the document; returns true even when no document is open.
        /// </summary>
        public bool ResetCurrentPageIndex()
        {
            if (PDFReaderDoc != null)
                PDFReaderDoc.UpdateCurPage(CurrentPageIndex);
            return true;
        }

        public int GetCurrentPageIndex()
        {
            return CurrentPageIndex;
        }

        public int GetCurBookPageIndex()
        {
            return GetBookPageIndex(current_page_index_);
        }

        /// <summary>
        /// Reads the "pageIndex" entry of the page dictionary as a name and parses it as an
        /// integer. It returns -100000 when the page, the entry or a numeric value is missing;
        /// AddAnnotByTopLeft uses that value to reject pages without a book index. Because GetPage
        /// clamps, an out-of-range index reads the nearest page.
        /// </summary>
        public int GetBookPageIndex(int pageIndex)
        {
            int num = 0;
            PDFReaderPage page = GetPage(pageIndex);
            if (page == null) return -100000;
            PDFObject obj = page.GetPDFPage().GetDict().GetElement("pageIndex");
            if (obj == null)
            {
                return -100000;
            }
            if (int.TryParse(obj.GetName(), out num))
            {
                return num;
            }
            return -100000;
        }
        /// <summary>
        /// -1 selects the current page. Returns the page dictionary's "chapterId" name, or "" when
        /// the entry is absent.
        /// </summary>
        public string GetChapterId(int pageIndex)
        {
            PDFObject obj;
            if (pageIndex == -1)
            {
                obj = GetCurrentPage().GetPDFPage().GetDict().GetElement("chapterId");
            }
            else
            {
                obj = GetPage(pageIndex).GetPDFPage().GetDict().GetElement("chapterId");
            }
            if (obj == null)
            {
                return "";
            }
            return obj.GetName();
        }

        /// <summary>
        /// Rebuilds the visible-page layout at the current zoom, shifted by dX/dY, then reloads
        /// annotations. In double-page mode the current page sits left of centre and the next page
        /// starts at centre. The vertical offset splits the zoom growth above and below; e.g.
        /// height 800, fit zoom 1.0, zoom 1.2 gives 960 - 800 = 160 and y = -80.
        /// </summary>
        public void SetVisiblePage(int dX = 0, int dY = 0)
        {
            // Must run before the layout list is cleared, because it releases annotations page by
            // page from the old layout.
            ReleaseAnnotResource();
            PDFReaderDoc reader = this.PDFReaderDoc;
            float zoom_factor = ZoomFactor;
            if (reader == null) return;

            if (zoom_factor == originZoomFactor)
            {
                dX = 0;
                dY = 0;
            }
            PageToDisplayInfoList.Clear();
            PDFReaderPage page;
            float imageWidth = 0f;
            float imageHeight = 0f;
            int x = 0;
            int y = 0;
            // Index 0 is laid out alone even in double-page mode, matching PageStep.
            if (CurPageMode == PageMode.DoublePage && CurrentPageIndex != 0)
            {
                for (int i = CurrentPageIndex; i <= CurrentPageIndex + 1; i++)
                {
                    page = reader.GetPage(i);
                    // A spread at the last page gets only the left page when the following page is
                    // not returned.
                    if (page != null)
                    {
                        imageWidth = page.GetPageWidth() * ZoomFactor;
                        imageHeight = page.GetPageHeight() * ZoomFactor;

                        y = 0 - ((int)(imageHeight - page.GetPageHeight() * originZoomFactor) / 2) - dY;
                        if (i == CurrentPageIndex)
                        {
                            x = ClientWidth / 2 - (int)imageWidth - dX;
                        }
                        else
                        {
                            x = ClientWidth / 2 - dX;
                        }
                        PageToDisplayInfoList.Add(new PageToDisplay
                        {
                            scroll_bar_x = x,
                            scroll_bar_y = y,
                            page_index = i
                        });
                    }
                }
            }
            else
            {
                page = reader.GetPage(CurrentPageIndex);

                imageWidth = page.GetPageWidth() * ZoomFactor;
                imageHeight = page.GetPageHeight() * ZoomFactor;
                y = 0 - ((int)(imageHeight - page.GetPageHeight() * originZoomFactor) / 2) - dY;
                // Centres a single page; e.g. ClientWidth 1200 and zoomed width 720 give x = 600 -
                // 360 = 240.
                x = ClientWidth / 2 - (int)imageWidth / 2 - dX;
                PageToDisplayInfoList.Add(new PageToDisplay
                {
                    scroll_bar_x = x,
                    scroll_bar_y = y,
                    page_index = CurrentPageIndex
                });
            }
            // Annotations are loaded only after the layout exists, since loading walks
            // PageToDisplayInfoList.
            LoadAnnotResorce();
            ActRefreshInk();
        }

        /// <summary>
        /// In double-page mode the cover at 0 goes to 1; otherwise the index advances by PageStep,
        /// e.g. 1 → 3 or, in single-page mode, 4 → 5.
        /// </summary>
        public bool GoToNextPage()
        {
            int next_page = CurrentPageIndex;
            if (CurPageMode == PageMode.DoublePage && CurrentPageIndex == 0)
                next_page = next_page + 1;
            else
                next_page = next_page + PageStep;
            return GoToPage(next_page);
        }

        /// <summary>
        /// In double-page mode, 2 goes back to 1 instead of 0; otherwise the index drops by
        /// PageStep, e.g. 3 → 1, while 1 → -1 is clamped to 0 by GoToPage.
        /// </summary>
        public bool GoToPrePage()
        {
            int next_page = CurrentPageIndex;
            if (CurPageMode == PageMode.DoublePage && CurrentPageIndex == 2)
                next_page = next_page - 1;
            else
                next_page = next_page - PageStep;
            return GoToPage(next_page);
        }

        /// <summary>
        /// Clamps the target into the document and returns false if it equals the current page.
        /// Otherwise it resets scrolling, records the index in the annotation store and updates
        /// extendHeight. It then restores the fit zoom, rebuilds the layout and syncs the
        /// document's current page. extendHeight is computed with the zoom in effect before the
        /// reset.
        /// </summary>
        public bool GoToPage(int page_index)
        {
            PDFReaderDoc reader = this.PDFReaderDoc;
            if (reader == null)
            {
                logger.Warn("pdf document is null");
                return false;
            }
            nextPreClicked = true;
            prePageIndex = CurrentPageIndex;
            int total_page_count = reader.GetPageCount();
            if (page_index < 0) page_index = 0;
            if (page_index >= total_page_count) page_index = total_page_count - 1;
            if (prePageIndex == page_index) return false;
            scroll_x = 0; scroll_x_temp = 0; scroll_y = 0; scroll_y_temp = 0;
            AnnotInfoUtil.Instance.SavePageIndex(page_index);
            extendHeight = reader.GetPagesRealHeight(page_index, zoom_factor_);
            CurrentPageIndex = page_index;
            ZoomFactor = originZoomFactor;
            SetVisiblePage();
            ResetCurrentPageIndex();
            return true;
        }

        /// <summary>
        /// Maps a device-pixel window rectangle into page coordinates with the inverse of the
        /// page's display matrix. The rectangle is passed as left, bottom, right, top, so its
        /// corners are swapped into PDF's upward y orientation before the transform.
        /// </summary>
        public bool WindowToDoc(int page_index, Rectangle window_rect, ref RectF doc_rect)
        {
            if (this.PageToDisplayInfoList.Count > 0)
            {
                PDFReaderDoc reader = this.PDFReaderDoc;
                float zoom_factor = ZoomFactor;
                Rotation rotate = page_rotation_;
                foreach (PageToDisplay info in this.PageToDisplayInfoList)
                {
                    PDFReaderPage page = reader.GetPage(info.page_index);
                    if (page.GetPageIndex() == page_index)
                    {
                        float imageWidth = 0f;
                        float imageHeight = 0f;
                        if (rotate == Rotation.e_Rotation0 || rotate == Rotation.e_Rotation180)
                        {
                            imageHeight = page.GetPageHeight() * zoom_factor;
                            imageWidth = page.GetPageWidth() * zoom_factor;
                        }
                        else
                        {
                            imageHeight = page.GetPageWidth() * zoom_factor;
                            imageWidth = page.GetPageHeight() * zoom_factor;
                        }

                        Matrix2D display_matrix = new Matrix2D();

                        if (reader.IsDynamicXFA())
                        {
                            display_matrix = page.GetXFAPage().GetDisplayMatrix(info.scroll_bar_x, info.scroll_bar_y, (int)imageWidth, (int)imageHeight, rotate);
                        }
                        else
                        {
                            display_matrix = page.GetPDFPage().GetDisplayMatrix(info.scroll_bar_x, info.scroll_bar_y, (int)imageWidth, (int)imageHeight, rotate);
                        }
                        Matrix2D reverse_matrix = new Matrix2D();

                        reverse_matrix.SetReverse(display_matrix);
                        doc_rect = new RectF(window_rect.Left, window_rect.Bottom, window_rect.Right, window_rect.Top);
                        doc_rect.Transform(reverse_matrix);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps one page point to window coordinates through the page's display matrix, truncating
        /// to whole pixels; false if the page is not in the layout.
        /// </summary>
        public bool DocToWindow(int page_index, PointF doc_point, ref Point window_point)
        {
            // 判断是否无显示页面
            if (this.PageToDisplayInfoList.Count > 0)
            {
                PDFReaderDoc reader = this.PDFReaderDoc;
                float zoom_factor = ZoomFactor;
                Rotation rotate = page_rotation_;
                foreach (PageToDisplay info in this.PageToDisplayInfoList)
                {
                    PDFReaderPage page = PDFReaderDoc.GetPage(info.page_index);
                    if (page.GetPageIndex() == page_index)
                    {
                        float imageWidth = 0f;
                        float imageHeight = 0f;
                        if (rotate == Rotation.e_Rotation0 || rotate == Rotation.e_Rotation180)
                        {
                            imageHeight = page.GetPageHeight() * zoom_factor;
                            imageWidth = page.GetPageWidth() * zoom_factor;
                        }
                        else
                        {
                            imageHeight = page.GetPageWidth() * zoom_factor;
                            imageWidth = page.GetPageHeight() * zoom_factor;
                        }

                        Matrix2D display_matrix = new Matrix2D();

                        if (reader.IsDynamicXFA())
                        {
                            display_matrix = page.GetXFAPage().GetDisplayMatrix(info.scroll_bar_x, info.scroll_bar_y, (int)imageWidth, (int)imageHeight, rotate);
                        }
                        else
                        {
                            display_matrix = page.GetPDFPage().GetDisplayMatrix(info.scroll_bar_x, info.scroll_bar_y, (int)imageWidth, (int)imageHeight, rotate);
                        }

                        float x = doc_point.x;
                        float y = doc_point.y;

                        display_matrix.TransformPoint(ref x, ref y);
                        window_point.X = (int)x;
                        window_point.Y = (int)y;

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a page rectangle to a window rectangle. The transformed corners are normalized,
        /// then top and bottom are swapped if needed so top is the smaller screen y. Edges are
        /// rounded with +0.5; e.g. left 10.4 and right 30.6 give X 10 and Width (int)20.7 = 20.
        /// </summary>
        public bool DocToWindow(int page_index, RectF doc_rect, ref Rectangle window_rect)
        {
            if (this.PageToDisplayInfoList.Count > 0)
            {
                PDFReaderDoc reader = this.PDFReaderDoc;
                float zoom_factor = ZoomFactor;
                Rotation rotate = page_rotation_;

                foreach (PageToDisplay info in this.PageToDisplayInfoList)
                {
                    PDFReaderPage page = reader.GetPage(info.page_index);
                    if (page.GetPageIndex() == page_index)
                    {
                        float imageWidth = 0f;
                        float imageHeight = 0f;

                        if (rotate == Rotation.e_Rotation0 || rotate == Rotation.e_Rotation180)
                        {
                            imageHeight = page.GetPageHeight() * zoom_factor;
                            imageWidth = page.GetPageWidth() * zoom_factor;
                        }
                        else
                        {
                            imageHeight = page.GetPageWidth() * zoom_factor;
                            imageWidth = page.GetPageHeight() * zoom_factor;
                        }

                        Matrix2D display_matrix = new Matrix2D();

                        if (reader.IsDynamicXFA())
                        {
                            display_matrix = page.GetXFAPage().GetDisplayMatrix(info.scroll_bar_x, info.scroll_bar_y, (int)imageWidth, (int)imageHeight, rotate);
                        }
                        else
                        {
                            display_matrix = page.GetPDFPage().GetDisplayMatrix(info.scroll_bar_x, info.scroll_bar_y, (int)imageWidth, (int)imageHeight, rotate);
                        }

                        RectF r = new RectF(doc_rect.left, doc_rect.bottom, doc_rect.right, doc_rect.top);
                        display_matrix.TransformRect(r);
                        r.Normalize();
                        // Normalize orders the edges for PDF's upward y, which leaves bottom
                        // greater than top in screen terms after the transform; this swap restores
                        // top < bottom.
                        if (r.bottom < r.top)
                        {
                            float temp = r.bottom;
                            r.bottom = r.top;
                            r.top = temp;
                        }
                        window_rect.X = (int)(r.left + 0.5);
                        window_rect.Y = (int)(r.top + 0.5);
                        window_rect.Width = (int)(r.right - r.left + 0.5);
                        window_rect.Height = (int)(r.bottom - r.top + 0.5);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the rectangle overload, expects a point in logical units. Page size and offsets
        /// are divided by DPIRatio before building the matrix, the size is taken unrotated, and the
        /// regular PDF page is used even for XFA documents.
        /// </summary>
        public bool WindowToDoc(int page_index, Point window_point, ref PointF doc_point)
        {
            if (PageToDisplayInfoList.Count > 0)// 判断是否无显示页面
            {
                PDFReaderDoc reader = this.PDFReaderDoc;
                float zoom_factor = ZoomFactor;
                Rotation rotate = page_rotation_;
                foreach (PageToDisplay info in this.PageToDisplayInfoList)
                {
                    PDFReaderPage page = reader.GetPage(info.page_index);
                    if (page.GetPageIndex() == page_index)
                    {
                        float imageWidth = 0f;
                        float imageHeight = 0f;
                        int scrollBarX = 0;
                        int scrollBarY = 0;
                        imageHeight = page.GetPageHeight() * zoom_factor / PelbeLixContext.GraphicContext.DPIRatio;
                        imageWidth = page.GetPageWidth() * zoom_factor / PelbeLixContext.GraphicContext.DPIRatio;
                        scrollBarX = (int)(info.scroll_bar_x / PelbeLixContext.GraphicContext.DPIRatio);
                        scrollBarY = (int)(info.scroll_bar_y / PelbeLixContext.GraphicContext.DPIRatio);
                        Matrix2D display_matrix = new Matrix2D();

                        display_matrix = page.GetPDFPage().GetDisplayMatrix(scrollBarX, scrollBarY, (int)imageWidth, (int)imageHeight, rotate);
                        float x = window_point.X;
                        float y = window_point.Y;
                        Matrix2D reverse_matrix = new Matrix2D();

                        reverse_matrix.SetReverse(display_matrix);
                        reverse_matrix.TransformPoint(ref x, ref y);
                        doc_point.Set(x, y);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Converts a client point to a position on the current page. Negative input clamps to 0,
        /// then pdfLeft/pdfTop + 1 are added. The icon width is subtracted from y so the result is
        /// the icon's lower-left anchor; e.g. a page y of 500 becomes 481.85. Returns null when the
        /// conversion fails.
        /// </summary>
        public PointF PDFToDoc(int x, int y)
        {
            if (x < 0) x = 0;
            if (y < 0) y = 0;
            x += (int)(pdfLeft + 1);
            y += (int)(pdfTop + 1);

            PointF point = new PointF();
            if (!WindowToDoc(GetCurrentPageIndex(), new Point(x, y), ref point))
            {
                logger.Error("WindowToDoc false", GetCurrentPageIndex(), new Point(x, y).ToString());
                return null;
            }

            float annotWidth = GetAnnotIconWidth();
            point.y = point.y - annotWidth;

            return point;
        }

        /// <summary>
        /// Rejects the call when the current page has no book index, then stamps the platform and
        /// current page index on info before converting its position.
        /// </summary>
        public bool AddAnnotByTopLeft(AnnotInfo info, out string id)
        {
            id = "";
            if (GetCurBookPageIndex() == -100000)
            {
                logger.Error("当前页面不是教材页面");
                return false;
            }
            if (info == null) { logger.Warn("the param info is null"); return false; }
            info.Platform = Platform;
            info.PageIndex = CurrentPageIndex;
            PDFToDoc(info.X, info.Y);
            return true;
        }

        /// <summary>
        /// Stamps this viewer's platform on info before adding; returns the result of
        /// AddAnnotWithoutRePaint, with id set to the assigned or existing id.
        /// </summary>
        public bool AddAnnot(AnnotInfo info, out string id)
        {
            id = "";
            if (info == null)
            {
                logger.Warn("the param info is null");
                return false;
            }
            info.Platform = Platform;
            if (!AddAnnotWithoutRePaint(info, out id))
            {
                return false;
            }
           
            return true;
        }
        /// <summary>
        /// Updates the stored record through AnnotInfoUtil and always returns true; the annotation
        /// on the page is not touched here.
        /// </summary>
        public bool EditAnnot(AnnotInfo info)
        {
            AnnotInfoUtil.Instance.UpdateAnnotInfo(info);
            return true;
        }
        /// <summary>
        /// Finds the pair by AnnotInfo id and returns false if none exists. The pair is dropped
        /// from the list and the store before the page removal is attempted, so a false result from
        /// RemoveAnnot leaves both already updated and the handles undisposed.
        /// </summary>
        public bool RemoveAnnot(AnnotInfo info)
        {
            if (info == null) return false;
            AnnotScreenPair pair = null;
            foreach (var p in annotScreenPairList)
            {
                if (p.AnnotInfo.Id == info.Id)
                {
                    pair = p;
                    break;
                }
            }
            if (pair == null)
            {
                return false;
            }
            annotScreenPairList.Remove(pair);
            AnnotInfoUtil.Instance.RemoveAnnotInfo(info.Id);
            int page = Util.TranformPage(PDFReaderDoc.GetFilePath(), info.PageIndex);
            if (!GetPage(page).GetPDFPage().RemoveAnnot(pair.PDFAnnot)) return false;
            pair.PDFAnnot.Dispose();
            pair.PDFScreen.Dispose();
            return true;
        }

        /// <summary>
        /// Loads annotations for each page in the current layout, skipping pages already marked as
        /// loaded.
        /// </summary>
        public void LoadAnnotResorce()
        {
            PageToDisplayInfoList.ForEach((p) =>
            {
                LoadAnnotByPageIndex(p.page_index);
            });
        }
        /// <summary>
        /// Loads one page's annotations. Existing annotations that PDFAnnotUtil maps to an
        /// AnnotInfo are kept, and the rest are disposed. Stored records for the page's book index
        /// are then added through AddAnnots. Visibility for the "pc" resource and Mark types is
        /// applied, pairs for the kept annotations are appended, and product visibility is applied
        /// last.
        /// </summary>
        public void LoadAnnotByPageIndex(int pageIndex, bool force = false)
        {
            if (!force && annotLoadedIndex.Contains(pageIndex))
            {
                return;
            }
            // The page is marked loaded before anything else, so it stays marked even if a later
            // step throws.
            annotLoadedIndex.Add(pageIndex);
            PDFPage page = GetPage(pageIndex).GetPDFPage();
            int annotCount = page.GetAnnotCount();
            List<AnnotInfo> annotInfoList = new List<AnnotInfo>();
            List<Annot> prodAnnotInfoList = new List<Annot>();
            for (int i = 0; i < annotCount; i++)
            {
                var annot = page.GetAnnot(i);
                AnnotInfo annotInfo = PDFAnnotUtil.GetAnnotInfoByProductAnnot(annot);
                if (annotInfo == null)
                {
                    annot.Dispose();
                    continue;
                }
                // Annotations without a unique ID get a new GUID; CanAnnotMove matches pairs by
                // this ID.
                if (string.IsNullOrEmpty(annot.GetUniqueID())) annot.SetUniqueID(Guid.NewGuid().ToString());
                prodAnnotInfoList.Add(annot);
                annotInfoList.Add(annotInfo);
            }

            List<AnnotInfo> infos = AnnotInfoUtil.Instance.GetAnnotInfosByBookPageIndex(GetBookPageIndex(pageIndex));
            AddAnnots(infos);
            // Resource types governed by isHideSelfAnnot; "Mark" is handled separately by
            // isHideMarkAnnot.
            List<string> types = new List<string>(){ "Other", "Word", "Pdf", "Ppt", "Txt", "Image", "Pics", "Audio", "Video" };
            if (isHideSelfAnnot)
            {
                foreach (var type in types)
                {
                    HideAnnot("pc", type);
                }
            }
            else
            {
                foreach (var type in types)
                {
                    ShowAnnot("pc", type);
                }
            }
            if (isHideMarkAnnot)
            {
                HideAnnot("pc", "Mark");
            }
            else
            {
                ShowAnnot("pc", "Mark");
            }
            for (int i = 0; i < annotInfoList.Count; i++)
            {
                // The Screen wraps the same annotation handle that the pair stores.
                AnnotScreenPair pair = new AnnotScreenPair(prodAnnotInfoList[i], new Screen(prodAnnotInfoList[i]));
                pair.AnnotInfo = annotInfoList[i];
                annotScreenPairList.Add(pair);
            }

            if (isHideAnnot)
            {
                HideAnnot("product", "");
            }
            else
            {
                ShowAnnot("product", "");
            }
        }

        /// <summary>
        /// Collects clones of the stored records for every visible page's book index, in layout
        /// order, so callers get separate objects from the store's own.
        /// </summary>
        public List<AnnotInfo> GetCurPageAnnotInfos()
        {
            List<AnnotInfo> ais = new List<AnnotInfo>();
            PageToDisplayInfoList.ForEach((p) =>
            {
                List<AnnotInfo> infos = AnnotInfoUtil.Instance.GetAnnotInfosByBookPageIndex(GetBookPageIndex(p.page_index));

                infos.ForEach((ai) => { ais.Add(ai.Clone()); });
            });
            return ais;
        }

        /// <summary>
        /// Returns false only for a null or empty list. A record that fails to add is logged and
        /// the rest are still processed, so true does not mean every record was placed.
        /// </summary>
        private bool AddAnnots(List<AnnotInfo> infos)
        {
            if (infos == null || infos.Count == 0) return false;
            string id = "";
            foreach (var info in infos)
            {
                if (!AddAnnotWithoutRePaint(info, out id))
                {
                    logger.Error("the Annot " + info.Id + " add error");
                }
            }
            return true;
        }
        /// <summary>
        /// Deserializes a JSON array of AnnotInfo into the store. Any exception, including
        /// malformed JSON or a literal null that makes the loop dereference null, is logged and
        /// returns false; records added before the failure stay in the store.
        /// </summary>
        public bool AddClientResJson(string clientResJson)
        {
            try
            {
                List<AnnotInfo> infos = JsonConvert.DeserializeObject<List<AnnotInfo>>(clientResJson);
                foreach (var p in infos)
                {
                    AnnotInfoUtil.Instance.AddAnnotInfo(p);
                }
            }
            catch (Exception e)
            {
                logger.Error("AddClientResJson error" + e.Message);
                return false;
            }
            return true;
        }

        public void InitInnerAnnotDefinitions()
        {
            List<AnnotBitmap> annots = Util.GetInnerAnnotBitmaps();
            AddAnnotDefinitions(annots.ToArray());
        }

        /// <summary>
        /// Registers icon definitions by type; null or empty input is ignored, and a type already
        /// present keeps its first definition while the duplicate is logged.
        /// </summary>
        public void AddAnnotDefinitions(AnnotBitmap[] ads)
        {
            if (ads == null || ads.Length == 0) return;
            foreach (AnnotBitmap ad in ads)
            {
                if (annotDefDic.ContainsKey(ad.Type))
                {
                    logger.Warn("the code", ad.Type, "does already exists");
                    continue;
                }
                annotDefDic[ad.Type] = ad;
            }
        }

        /// <summary>
        /// Creates a screen annotation with the type's icon on the page for info.PageIndex. The id
        /// is info.Id or a new GUID written back. A duplicate id logs and returns true without
        /// adding. Unknown types or missing pages return false. Position (0, 0) becomes (100, 100),
        /// written back. Product annotations also get their metadata in the annotation dictionary.
        /// The pair goes to the front of the list and the record into the store.
        /// </summary>
        public bool AddAnnotWithoutRePaint(AnnotInfo info, out string id)
        {
            id = System.Guid.NewGuid().ToString();
            if (string.IsNullOrEmpty(info.Id))
            {
                info.Id = id;
            }
            else
            {
                id = info.Id;
            }
            string idTemp = id;
            if (AnnotScreenPairList.Exists(s1 => s1.AnnotInfo.Id == idTemp))
            {
                logger.Warn("the annot " + id + " does already exists");
                return true;
            }
            string type = info.Type;
            int x = info.X;
            int y = info.Y;
            if (!annotDefDic.ContainsKey(type))
            {
                return false;
            }
            Bitmap bitmapTemp = annotDefDic[type].Image;
            int page = Util.TranformPage(PDFReaderDoc.GetFilePath(), info.PageIndex);
            PDFReaderPage pdfReaderPage = GetPage(page);
            if (pdfReaderPage == null)
            {
                return false;
            }
            PointF point = new PointF();
            // E.g. X = Y = 0 yields the rectangle (100, 100) to (118.15, 118.15).
            if (x == 0 && y == 0)
            {
                point.x = 100;
                point.y = 100;
                info.X = 100;
                info.Y = 100;
            }
            else
            {
                point.x = x;
                point.y = y;
            }
            RectF rect = GetAnnotRectF(point);
            Annot annot = pdfReaderPage.GetPDFPage().AddAnnot(Annot.Type.e_AnnotScreen, rect);
            annot.SetFlags(20);
            foxit.common.Image image = new foxit.common.Image();
            image.AddFrame(bitmapTemp);
            Screen screen = new Screen(annot);
            screen.SetImage(image, 0, 0);
            screen.SetTitle(type);
            screen.SetFlags(4);
            screen.SetUniqueID(id);
            screen.SetModifiedDateTime(foxit.common.DateTime.GetLocalTime().ToUTCTime());
            // Regenerates the appearance after icon, title and flags are set, so the page shows
            // the new annotation.
            annot.ResetAppearanceStream();
            if (info.IsProduct)
            {
                SetAnnotInfoToAnnot(info, annot);
            }
            AnnotScreenPairList.Insert(0, new AnnotScreenPair(annot, screen, info));
            AnnotInfoUtil.Instance.AddAnnotInfo(info);
            return true;
        }

        /// <summary>
        /// Validates placement before adding. The icon rectangle at info's position, defaulting to
        /// (100, 100), must lie inside the page's content bounding box when the page is parsed.
        /// Otherwise a message is shown and false is returned; an unparsed page always passes.
        /// </summary>
        public bool canAddAnnot(AnnotInfo info)
        {
            PointF point = new PointF();
            int page = Util.TranformPage(PDFReaderDoc.GetFilePath(), info.PageIndex);
            PDFReaderPage pdfReaderPage = GetPage(page);
            int x = info.X;
            int y = info.Y;
            // As in the add path, this check writes the (100, 100) default back into info.
            if (x == 0 && y == 0)
            {
                point.x = 100;
                point.y = 100;
                info.X = 100;
                info.Y = 100;
            }
            else
            {
                point.x = x;
                point.y = y;
            }
            RectF rect = GetAnnotRectF(point);
            if (pdfReaderPage.GetPDFPage().IsParsed() && !pdfReaderPage.GetPDFPage().CalcContentBBox(foxit.pdf.PDFPage.CalcMarginMode.e_CalcContentsBox).Contains(rect))
            {
                CommonHelper.CreateMessage("无法在页面边缘插入资源或批注");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the record's metadata into the annotation dictionary. String fields are stored as
        /// names and skipped when empty, pageIndex and size as integers, and x and y as floats from
        /// XF/YF. The type is written under both "SourceType" and "type".
        /// </summary>
        private void SetAnnotInfoToAnnot(AnnotInfo info, Annot annot)
        {
            PDFDictionary dic = annot.GetDict();
            if (dic == null || info == null)
            {
                logger.Warn("the param dict or ai is null");
                return;
            }
            SetKVToPDFDict("SourceType", info.Type, dic);
            SetKVToPDFDict("resId", info.Id, dic);
            SetKVToPDFDict("bookId", info.BookId, dic);
            SetKVToPDFDict("chapterId", info.ChapterId, dic);
            dic.SetAtInteger("pageIndex", info.PageIndex);
            SetKVToPDFDict("type", info.Type, dic);
            SetKVToPDFDict("platform", info.Platform, dic);
            SetKVToPDFDict("name", info.Name, dic);
            SetKVToPDFDict("realName", info.RealName, dic);
            dic.SetAtInteger("size", info.Size);
            SetKVToPDFDict("text", info.Text, dic);
            dic.SetAtFloat("x", info.XF);
            dic.SetAtFloat("y", info.YF);
        }

        /// <summary>
        /// Writes a name entry only when both key and value are non-empty, so empty fields leave
        /// any existing entry in place.
        /// </summary>
        private void SetKVToPDFDict(string key, string value, PDFDictionary dic)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value)) return;
            dic.SetAtName(key, value);
        }

        /// <summary>
        /// Releases loaded annotations and then disposes the document, clearing PDFReaderDoc. Any
        /// exception is logged and swallowed, so callers cannot tell whether release finished.
        /// </summary>
        public void Release()
        {
            try
            {
                ReleaseAnnotResource();
                var reader = PDFReaderDoc;

                if (reader != null)
                {
                    reader.Dispose();
                    PDFReaderDoc = null;
                }
            }
            catch(Exception e)
            {
                logger.Error(e);
            }
        }
        /// <summary>
        /// 释放批注资源
        /// </summary>
        public void ReleaseAnnotResource()
        {
            PageToDisplayInfoList.ForEach((p) =>
            {
                ReleasePageResource(p.page_index);
            });
            AnnotScreenPairList.Clear();
        }
        /// <summary>
        /// Frees annotation handles for one page and unmarks it as loaded. Pairs whose record's
        /// page index equals the page's book index have their screen disposed. The annotation is
        /// removed from the page unless it is a product annotation and this viewer is not the
        /// product platform, and it is then disposed.
        /// </summary>
        public void ReleasePageResource(int page)
        {
            var reader = PDFReaderDoc;
            if (reader == null)
            {
                return;
            }
            PDFReaderPage pdfReaderPage = reader.GetPage(page);
            if (pdfReaderPage == null)
            {
                return;
            }
            annotLoadedIndex.Remove(page);
            // Pairs are disposed here but stay in the list; the caller is expected to clear the
            // list, as ReleaseAnnotResource does.
            lock (AnnotScreenPairList)
            {
                for (int i = 0; i < AnnotScreenPairList.Count; i++)
                {
                    if (AnnotScreenPairList[i].AnnotInfo.PageIndex == GetBookPageIndex(page))
                    {
                        AnnotScreenPairList[i].PDFScreen.Dispose();
                        if (AnnotScreenPairList[i].AnnotInfo.Platform != "product" || platform == "product")
                        {
                            pdfReaderPage.GetPDFPage().RemoveAnnot(AnnotScreenPairList[i].PDFAnnot);
                        }
                        AnnotScreenPairList[i].PDFAnnot.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Returns true without work for an empty name or for the file already open. Otherwise it
        /// releases the current document, checks that the file exists, and resets page, zoom,
        /// catalog and loaded-page state. It then loads the file with a password derived from its
        /// name, and on a load error disposes the document and returns false.
        /// </summary>
        public bool OpenPDF(string fileName)
        {
            PDFReaderDoc reader = this.PDFReaderDoc;
            if (string.IsNullOrEmpty(fileName) || (this.fileName == fileName && reader != null ))
            {
                return true;
            }
            if (reader != null)
            {
                Release();
            }
            if (!System.IO.File.Exists(fileName))
            {
                logger.Warn(fileName + " does not exist");
                return false;
            }
            CurrentPageIndex = 0;
            prePageIndex = -1;
            annotLoadedIndex.Clear();
            zoom_factor_ = -1;
            originZoomFactor = -1;
            catalogs = null;
            this.fileName = fileName;
            if (PDFReaderDoc != null)
            {
                PDFReaderDoc.Dispose();
            }

            PDFReaderDoc = new PDFReaderDoc();
            string pwdName = System.IO.Path.GetFileName(fileName);
            // The password source is the file name without its last extension; e.g. "book.v2.pdf"
            // gives "book.v2". A name starting with its only dot, such as ".pdf", is kept whole
            // because dotIndex must be above 0.
            int dotIndex = pwdName.LastIndexOf('.');
            if (dotIndex > 0)
            {
                pwdName = pwdName.Substring(0, dotIndex);
            }
            ErrorCode errorCode = PDFReaderDoc.LoadPDFDocument(fileName, GetPdfPwd(pwdName));
            if (errorCode != ErrorCode.e_ErrSuccess)
            {
                logger.Error("LoadPDFDocument error", fileName, errorCode.ToString());
                PDFReaderDoc.Dispose();
                PDFReaderDoc = null;
                return false;
            }
            if (dpiX == 0 || dpiY == 0)
            {
                logger.Warn("the dpi is not inited");
            }
            // Page layout is prepared unrotated at the device dpi; the zoom is still -1 here, so
            // CalculateZoomFactor must run before rendering.
            PDFReaderDoc.UpdatePDFPages(dpiX, dpiY, Rotation.e_Rotation0, false);
      
            return true;
        }

        /// <summary>
        /// Lowers the zoom by 0.1 but not below the fit zoom (which also resets vertical scroll) or
        /// below 0.3. It returns false only when already at the 0.3 floor. E.g. a fit zoom of 1.0
        /// with zoom 1.05 gives 0.95, clamped back to 1.0.
        /// </summary>
        public bool ZoomOut()
        {
            float nOldZoomFactor = ZoomFactor;
            ZoomFactor -= 0.1f;
            if (ZoomFactor < originZoomFactor)
            {
                ZoomFactor = originZoomFactor;
                scroll_y = 0;
                scroll_y_temp = 0;
            }
            if (ZoomFactor < 0.3f)
            {
                ZoomFactor = 0.3f;
                if (ZoomFactor == nOldZoomFactor)
                    return false;
            }
            extendHeight = pDFReaderDoc.GetPagesRealHeight(CurrentPageIndex, zoom_factor_);
            SetVisiblePage();
            return true;

        }

        /// <summary>
        /// Raises the zoom by 0.1 up to 3 and rebuilds the layout. E.g. 2.95 becomes 3.05 and is
        /// clamped to 3 with true; the next call clamps 3.1 back to 3, equal to the old value, and
        /// returns false.
        /// </summary>
        public bool ZoomIn()
        {
            float nOldZoomFactor = ZoomFactor;
            ZoomFactor += 0.1f;
            if (ZoomFactor >= 3)
            {
                ZoomFactor = 3;
                if (ZoomFactor == nOldZoomFactor)
                    return false;
            }
            extendHeight = pDFReaderDoc.GetPagesRealHeight(CurrentPageIndex, zoom_factor_);
            SetVisiblePage();
            return true;
        }

        /// <summary>
        /// Derives the document password by AES-encoding the given text with a key from
        /// SecurContext. A key longer than 16 characters is split into its first 16 characters as
        /// key and its last 16 as IV; otherwise the same string serves as both.
        /// </summary>
        public string GetPdfPwd(string pToEncrypt)
        {
            string key = SecurContext.GetPdfKey();
            string IV = key;
            if (key.Length > 16)
            {
                IV = key.Substring(key.Length - 16);
                key = key.Substring(0, 16);
            }
            return Encryption.EncodeAES(pToEncrypt, key, IV);

        }

        /// <summary>
        /// Hides by setting opacity 0 on the matching screen annotations; see ShowOrHideAnnot for
        /// how platform and type select them.
        /// </summary>
        public bool HideAnnot(string platform, string type)
        {
            return ShowOrHideAnnot(platform, type, 0.0f);
        }

        public bool ShowAnnot(string platform, string type)
        {
            return ShowOrHideAnnot(platform, type, 1.0f);
        }

        /// <summary>
        /// Sets the opacity of matching screen annotations and rebuilds their appearance. With
        /// platform "product" it affects pairs whose record platform is "product". Otherwise it
        /// affects all non-product pairs when atype is empty, or only those of type atype. Any
        /// non-product platform value behaves the same. Returns true if at least one annotation
        /// changed.
        /// </summary>
        private bool ShowOrHideAnnot(string platform, string atype, float opacity)
        {
            if (string.IsNullOrEmpty(platform)) { logger.Warn("the platform ie empty"); return false; }
            bool res = false;
            if (platform == "product")
            {
                foreach (AnnotScreenPair pair in annotScreenPairList)
                {
                    if (pair.AnnotInfo.Platform == platform && pair.PDFScreen.GetType() == Annot.Type.e_AnnotScreen)
                    {
                        pair.PDFScreen.SetOpacity(opacity);
                        pair.PDFScreen.ResetAppearanceStream();
                        res = true;
                    }
                }
            }
            else if (atype == "")
            {
                foreach (AnnotScreenPair pair in annotScreenPairList)
                {
                    if (pair.AnnotInfo.Platform != "product" && pair.PDFScreen.GetType() == Annot.Type.e_AnnotScreen)
                    {
                        pair.PDFScreen.SetOpacity(opacity);
                        pair.PDFScreen.ResetAppearanceStream();
                        res = true;
                    }
                }
            }
            else
            {
                foreach (AnnotScreenPair pair in annotScreenPairList)
                {
                    if (pair.AnnotInfo.Platform != "product" && pair.PDFScreen.GetType() == Annot.Type.e_AnnotScreen && pair.AnnotInfo.Type == atype)
                    {
                        pair.PDFScreen.SetOpacity(opacity);
                        pair.PDFScreen.ResetAppearanceStream();
                        res = true;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// X position of a single centred page less the document's page spacing. The client width
        /// is in logical units while the page width is zoomed points.
        /// </summary>
        private float GetStartXPosWithMargin(int page_index)
        {
            PDFReaderDoc reader = this.PDFReaderDoc;
            if (reader == null) return 0f;
            PDFReaderPage page = reader.GetPage(page_index);
            float imageWidth = 0f;
            Rotation rotate = page_rotation_;
            float zoom_factor = ZoomFactor;
            if (rotate == Rotation.e_Rotation90 || rotate == Rotation.e_Rotation270)
            {
                imageWidth = page.GetPageHeight() * zoom_factor;
            }
            else
            {
                imageWidth = page.GetPageWidth() * zoom_factor;
            }
            return client_rect.Width / 2 - imageWidth / 2 - GetPageSpace();
        }

        #region annotation

        /// <summary>
        /// Builds a square of icon width whose lower-left corner is p in page space; e.g. (100,
        /// 100) gives (100, 100, 118.15, 118.15).
        /// </summary>
        public RectF GetAnnotRectF(PointF p)
        {
            float annotWidth = GetAnnotIconWidth();
            return new RectF(p.x, p.y, p.x + annotWidth, p.y + annotWidth);
        }

        /// <summary>
        /// Allows moving only annotations found in the pair list by unique ID. Those from this
        /// viewer's own platform may always move. Others may move only when this viewer is not the
        /// product platform and the record is not a product annotation. An empty or unknown
        /// annotation returns false.
        /// </summary>
        public bool CanAnnotMove(Annot annot)
        {
            if (annot == null || annot.IsEmpty())
            {
                logger.Warn("param annot is empty");
                return false;
            }
            foreach (AnnotScreenPair pair in annotScreenPairList)
            {
                if (annot.GetUniqueID() == pair.PDFAnnot.GetUniqueID())
                {
                    if (pair.AnnotInfo.Platform == Platform)
                    {
                        return true;
                    }
                    else
                    {
                        if (platform != "product" && !pair.AnnotInfo.IsProduct)
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// True when the points are more than 5 units apart; e.g. (0,0) and (3,4) are exactly 5
        /// apart, giving false.
        /// </summary>
        public bool DoesBeyondCheckDistance(PointF p1, PointF p2)
        {
            double l = Math.Sqrt((p1.x - p2.x) * (p1.x - p2.x) + (p1.y - p2.y) * (p1.y - p2.y));
            return l > 5;
        }

        public float GetAnnotIconWidth()
        {
            return _imageWidth * 0.55f;
        }

        #endregion

        #region utils

        /// <summary>
        /// Sets the fit zoom so the current page's height fills the client height in device pixels.
        /// E.g. 600 logical units at DPIRatio 1.5 over a 792-point page gives 900 / 792 ≈ 1.136.
        /// When that differs from the current zoom, or no zoom is set yet, the current zoom is
        /// reset to it and extendHeight is recomputed.
        /// </summary>
        public void CalculateZoomFactor()
        {
            PDFReaderDoc pDFReaderDoc = this.pDFReaderDoc;
            if (pDFReaderDoc == null)
                return;

            originZoomFactor = client_rect.Height * GraphicContext.DPIRatio / GetCurrentPage().GetPageHeight();

            if (originZoomFactor != zoom_factor_ || zoom_factor_ < 0.0f)
            {
                zoom_factor_ = originZoomFactor;
                extendHeight = pDFReaderDoc.GetPagesRealHeight(CurrentPageIndex, zoom_factor_);
            }
        }

        /// <summary>
        /// In "pdf_reader" mode returns the whole document's height at the current zoom. Otherwise
        /// it returns the current page's zoomed height plus default spacing above and below; e.g.
        /// 792 × 1.0 + 2 × 10 = 812. Returns 0 without a document or page.
        /// </summary>
        public float GetBookOrCurPageRealHeight()
        {
            var reader = pDFReaderDoc;
            if (reader == null)
            {
                logger.Warn("the reader doc is null");
                return 0;
            }
            if (readingMode == "pdf_reader")
            {
                return reader.GetRealHeight(this.zoom_factor_);
            }
            else
            {
                var pdfpage = reader.GetPage(CurrentPageIndex);
                if (pdfpage == null)
                {
                    logger.Warn("the apge {0} does not exist", CurrentPageIndex);
                    return 0;
                }
                else
                {
                    return pdfpage.GetPageHeight() * this.zoom_factor_ + 2 * pdfpage.GetDefaultPageSpace();
                }
            }
        }


        /// <summary>
        /// A document must be open, since its outline root is read on every call.
        /// </summary>
        public List<Catalog> GetBookCatalog()
        {
            PDFDoc document = this.PDFReaderDoc.GetPDFDocument();
            // The catalog is built once per opened document and cached. Later calls return the same
            // list even though the bookmark handles are disposed after every call.
            if (this.catalogs == null)
            {
                this.catalogs = new List<Catalog>();
                this.bookmarks = new List<Bookmark>();
                this.BuildRootCataLogsData(document.GetRootBookmark());
            }
            for (int i = 0; i < bookmarks.Count; i++)
            {
                bookmarks[i].Dispose();
            }
            bookmarks.Clear();
            return this.catalogs;
        }

        /// <summary>
        /// Every bookmark handle visited, including the root and the empty handle that ends each
        /// sibling chain, goes into bookmarks so GetBookCatalog can dispose all of them. Top-level
        /// children become root catalog entries, and an empty root leaves the catalog empty.
        /// </summary>
        private void BuildRootCataLogsData(Bookmark rootmark)
        {
            this.bookmarks.Add(rootmark);
            if (rootmark.IsEmpty())
            {
                return;
            }
            Bookmark child = rootmark.GetFirstChild();
            this.bookmarks.Add(child);
            while (!child.IsEmpty())
            {
                this.BuildCatalogsData(null, child);
                child = child.GetNextSibling();
                this.bookmarks.Add(child);
            }
        }

        /// <summary>
        /// Walks the outline depth first, keeping sibling order. Each non-empty bookmark becomes a
        /// Catalog under parent, or at the root when parent is null, and its children are built
        /// before its next sibling.
        /// </summary>
        private void BuildCatalogsData(Catalog parent, Bookmark bookmark)
        {
            if (bookmark.IsEmpty())
            {
                return;
            }
            Catalog catalog = this.ToCatalogData(bookmark);
            if (parent == null)
            {
                this.catalogs.Add(catalog);
            }
            else
            {
                parent.Children.Add(catalog);
            }
            Bookmark child = bookmark.GetFirstChild();
            this.bookmarks.Add(child);
            while (!child.IsEmpty())
            {
                this.BuildCatalogsData(catalog, child);
                child = child.GetNextSibling();
                this.bookmarks.Add(child);
            }
        }

        /// <summary>
        /// Converts one bookmark to a Catalog with its title and destination page. A bookmark
        /// without a destination maps to page 0, so it points at the first page. The destination
        /// handle is disposed here once its index has been read.
        /// </summary>
        private Catalog ToCatalogData(Bookmark bookmark)
        {
            if (bookmark == null || bookmark.IsEmpty())
                return null;

            var destination = bookmark.GetDestination();
            int pageIndex = 0;
            if (destination.IsEmpty())
            {
                pageIndex = 0;
            }
            else
            {
                pageIndex = destination.GetPageIndex(PDFReaderDoc.GetPDFDocument());
            }
            destination.Dispose();
            return new Catalog
            {
                Title = bookmark.GetTitle(),
                Page = pageIndex,
                Children = new List<Catalog>()
            };
        }
        #endregion



    }
}
