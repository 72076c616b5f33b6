using System;
using System.Drawing;

using foxit.common;
using foxit.common.fxcrt;
using foxit.pdf;
using PointF = foxit.common.fxcrt.PointF;

namespace BookCore.PDF
{
    /// <summary>
    /// One page of PDFReaderDoc: its size in device pixels at zoom 1, the running height of the
    /// pages up to and including it (without gaps), and the SDK page.
    /// </summary>
    public class PDFReaderPage : IDisposable
    {
        public PDFReaderPage()
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Dispose(bool disposing)
        {
            if (null != pdf_page_)
            {
                pdf_page_.Dispose();
                pdf_page_ = null;
            }
            xfa_page_ = null;
        }

        public void SetPageHeight(float height)
        {
            height_ = height;
        }

        public float GetPageHeight()
        {
            return height_;
        }

        public void SetPageWidth(float width)
        {
            width_ = width;
        }

        public float GetPageWidth()
        {
            return width_;
        }

        public void SetPageTotalHeightWithOutSpace(float total_height)
        {
            total_height_ = total_height;
        }

        /// <summary>
        /// Bottom edge of this page in the one-column layout, one gap above each page: running
        /// heights 800 and 1700 at zoom 1.5 give 1700 * 1.5 + 2 * 6 = 2562 for page 1.
        /// </summary>
        public float GetPageTotalHeightWithSpace(float zoom)
        {
            return total_height_ * zoom + (index_ + 1) * default_page_space_;
        }

        public void SetPDFPage(PDFPage pdf_page)
        {
            if (null != pdf_page_ && pdf_page_ != pdf_page)
                pdf_page_.Dispose();
            pdf_page_ = pdf_page;
        }

        public PDFPage GetPDFPage()
        {
            return pdf_page_;
        }

        public void SetXFAPage(foxit.addon.xfa.XFAPage xfa_page)
        {
            xfa_page_ = xfa_page;
        }

        public foxit.addon.xfa.XFAPage GetXFAPage()
        {
            return xfa_page_;
        }

        public void SetPageIndex(int index)
        {
            index_ = index;
        }

        public int GetPageIndex()
        {
            return index_;
        }

        /// <summary>
        /// The engine stand-in has no text layer, so no character is ever found (-1).
        /// </summary>
        public int GetCharIndexByPoint(PointF page_point)
        {
            return -1;
        }

        public int GetDefaultPageSpace()
        {
            return default_page_space_;
        }

        /// <summary>
        /// Renders the part of the page that lies in a bitmap_width x bitmap_height bitmap, the
        /// page being drawn at (cx, cy) with size width x height (cx, cy are 0 or negative for a
        /// page clipped at the top or left). The page is parsed first if needed. The caller
        /// disposes the bitmap; null when there is no page or nothing to draw. render_form is not
        /// used: the documents carry no form to draw.
        /// </summary>
        public Bitmap GetRenderPageBuffer(PDFReaderDoc doc, int bitmap_width, int bitmap_height, int cx, int cy, int width, int height, Rotation rotate, bool render_form)
        {
            if (null == pdf_page_ || bitmap_width <= 0 || bitmap_height <= 0)
                return null;
            if (!pdf_page_.IsParsed())
                pdf_page_.StartParse(0, null, false);

            Bitmap bitmap = new Bitmap(bitmap_width, bitmap_height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
                graphics.Clear(Color.White);

            Matrix2D matrix = pdf_page_.GetDisplayMatrix(cx, cy, width, height, rotate);
            Renderer renderer = new Renderer(bitmap, false);
            renderer.StartRender(pdf_page_, matrix, null);
            return bitmap;
        }

        private const int default_page_space_ = 6;
        private int index_;
        private float height_;
        private float width_;
        private float total_height_;
        private PDFPage pdf_page_ = null;
        private foxit.addon.xfa.XFAPage xfa_page_ = null;
    }
}
