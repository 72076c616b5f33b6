/*
 * Wraps a Foxit PDFDoc for an on-screen viewer. LoadPDFDocument opens the file with a password and
 * runs the document's JavaScript open action. UpdatePDFPages then turns each page's point size
 * into device pixels, fills reader_page_list_ and builds a running table of page heights.
 * FindVisiblePage, GetRealHeight, GetRealWidth and GetPagesRealHeight combine that table and the
 * page objects with a zoom factor and a fixed page gap, mapping scroll positions to page indexes
 * and sizing the scroll area. Page lookups depend on UpdatePDFPages having run after a successful
 * load.
 */
using System;
using System.Collections.Generic;

using foxit;
using foxit.common;
using foxit.common.fxcrt;
using foxit.pdf;
using foxit.pdf.annots;
using foxit.pdf.interform;

namespace BookCore.PDF
{
    public class PDFReaderDoc : IDisposable
    {
        public PDFReaderDoc()
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Release runs both on an explicit Dispose and from the finalizer. SuppressFinalize is
        /// called only on the explicit path, so a disposed object is not released again by the
        /// finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                GC.SuppressFinalize(this);
            Release();
        }
        ~PDFReaderDoc()
        {
            Dispose(false);
        }

        /// <summary>
        /// Path and password are stored before loading is tried, so ReLoadDocument can repeat the
        /// same call. On failure the error code from LoadW is returned as is, and is_load_document_
        /// stays false.
        /// </summary>
        public ErrorCode LoadPDFDocument(string input_file_path, string pwd = "")
        {
            file_path_ = input_file_path;

            this.password_ = pwd;

            is_load_document_ = false;

            pdf_doc_ = new PDFDoc(input_file_path);

            ErrorCode ret = ErrorCode.e_ErrSuccess;

            ret = pdf_doc_.LoadW(this.password_);

            if (ret != ErrorCode.e_ErrSuccess)
            {
                return ret;
            }

            try
            {
                // A PDFException raised by the open action is returned as its error code. A
                // document that loads but fails here therefore also counts as not loaded.
                pdf_doc_.DoJSOpenAction();
            }
            catch (PDFException e)
            {
                return e.GetErrorCode();
            }
            is_load_document_ = true;
            return ErrorCode.e_ErrSuccess;
        }

        public ErrorCode ReLoadDocument()
        {
            return this.LoadPDFDocument(file_path_, password_);
        }

        /// <summary>
        /// Page wrappers are released first, then the form filler, the form and the document. Each
        /// field is set to null and the list is cleared, so a repeated call skips what is already
        /// gone.
        /// </summary>
        void Release()
        {
            for (int i = 0; i < reader_page_list_.Count; i++)
                reader_page_list_[i].Dispose(true);
            reader_page_list_.Clear();

            if (null != form_filler_)
            {
                form_filler_.Dispose();

                form_filler_ = null;
            }

            if (null != pdf_form_)
            {
                pdf_form_.Dispose();

                pdf_form_ = null;
            }

            if (null != pdf_doc_)
            {
                pdf_doc_.Dispose();

                pdf_doc_ = null;
            }
        }

        /// <summary>
        /// Each page size in points (1/72 inch) is scaled by the logical DPI, and half a pixel is
        /// added. For example, 612 pt at 96 DPI gives 612/72*96 = 816, plus 0.5, which is 816.5. If
        /// pages are already built and no update is asked for, the existing page objects are reused
        /// and only their sizes are reset. Otherwise the old ones are disposed and new ones are
        /// created. The method always returns true.
        /// </summary>
        public bool UpdatePDFPages(int logpixel_x, int logpixel_y, Rotation rotate, bool need_update_page_list)
        {
            real_height_ = 0.0f;
            real_width = 0.0f;
            if ((!is_init_pages_) || need_update_page_list)
            {
                for (int i = 0; i < reader_page_list_.Count; i++)
                    reader_page_list_[i].Dispose(true);

                reader_page_list_.Clear();

                real_height_ = 0.0f;
                real_width = 0.0f;

                // For dynamic XFA the page count is not read from the PDF, so total_page_count_
                // keeps its earlier value.
                if (!is_dynamic_xfa_)
                    total_page_count_ = pdf_doc_.GetPageCount();
            }

            // Entry i holds the unzoomed vertical extent of pages 0 through i, without gaps. For
            // example, three upright pages 800, 800 and 600 px tall give 800, 1600 and 2200.
            pagesRealHeightArr = new float[total_page_count_];
            for (int i = 0; i < total_page_count_; i++)
            {
                PDFReaderPage reader_page = (is_init_pages_ && !need_update_page_list) ? reader_page_list_[i] : new PDFReaderPage();

                PDFPage pdf_page = null;
                foxit.addon.xfa.XFAPage xfa_page = null;

                float page_width = 0.0f;
                float page_height = 0.0f;

                if (!is_dynamic_xfa_)
                {
                    pdf_page = pdf_doc_.GetPage(i);

                    // An empty page, like any page in the dynamic XFA case, keeps a size of 0. It
                    // then adds only the 0.5 px offset in each direction.
                    if (pdf_page.IsEmpty())
                    {
                        page_width = 0.0f;

                        page_height = 0.0f;
                    }
                    else
                    {
                        page_width = pdf_page.GetWidth();

                        page_height = pdf_page.GetHeight();
                    }
                }

                float page_real_width = (page_width / 72) * logpixel_x + 0.5f;

                float page_real_height = (page_height / 72) * logpixel_y + 0.5f;

                // At 90 or 270 degrees the page's width becomes its vertical extent and its height
                // becomes its horizontal extent. real_height_ adds up the vertical extents, and
                // real_width keeps the widest horizontal one.
                if (rotate == Rotation.e_Rotation90 || rotate == Rotation.e_Rotation270)
                {
                    if (0 == i)
                    {
                        pagesRealHeightArr[i] = page_real_width;
                    }
                    else
                    {
                        pagesRealHeightArr[i] = page_real_width + pagesRealHeightArr[i - 1];
                    }
                    real_height_ += page_real_width;
                    if (page_real_height > real_width)
                        real_width = page_real_height;
                }
                else
                {
                    if (0 == i)
                    {
                        pagesRealHeightArr[i] = page_real_height;
                    }
                    else
                    {
                        pagesRealHeightArr[i] = page_real_height + pagesRealHeightArr[i - 1];
                    }
                    real_height_ += page_real_height;
                    if (page_real_width > real_width)
                        real_width = page_real_width;
                }

                reader_page.SetPageHeight(page_real_height);
                reader_page.SetPageWidth(page_real_width);
                // Each page stores the running vertical total through itself, unzoomed and without
                // gaps.
                reader_page.SetPageTotalHeightWithOutSpace(real_height_);

                reader_page.SetPDFPage(pdf_page);
                reader_page.SetXFAPage(xfa_page);
                reader_page.SetPageIndex(i);

                // Dictionary.Add throws on a key that already exists. It is only reached after the
                // list was cleared, or on the first build, so every index is new.
                if ((!is_init_pages_) || need_update_page_list)
                    reader_page_list_.Add(i, reader_page);
            }

            is_init_pages_ = true;
            return true;
        }

        /// <summary>
        /// The start page is the first page whose value from GetPageTotalHeightWithSpace(zoom) lies
        /// more than 1 unit past start_pos. From there, the end page is the first page whose value
        /// plus page_space_ exceeds end_pos, or the last page if none does. If no page passes the
        /// start test, both ref values keep what the caller passed in.
        /// </summary>
        public void FindVisiblePage(float start_pos, float end_pos, ref int start_page_index, ref int end_page_index, float zoom_factor)
        {
            for (int i = 0; i < total_page_count_; i++)
            {
                PDFReaderPage reader_page = reader_page_list_[i];
                if ((reader_page.GetPageTotalHeightWithSpace(zoom_factor) - start_pos) > 1.0f)
                {
                    start_page_index = reader_page.GetPageIndex();
                    if (i != 0)
                        start_pos = reader_page_list_[i - 1].GetPageTotalHeightWithSpace(zoom_factor);
                    else
                        start_pos = 0.0f;

                    for (int j = i; j < total_page_count_; j++)
                    {
                        PDFReaderPage tmp_reader_page = reader_page_list_[j];
                        if ((tmp_reader_page.GetPageTotalHeightWithSpace(zoom_factor) + page_space_) > end_pos)
                        {
                            end_page_index = tmp_reader_page.GetPageIndex();
                            break;
                        }
                        else
                            end_page_index = total_page_count_ - 1;
                    }

                    break;
                }
            }
            // If end_page_index ends up below start_page_index, it is set to the last page. With
            // zero pages that gives -1.
            if (end_page_index < start_page_index)
            {
                end_page_index = total_page_count_ - 1;
            }
        }

        public PDFDoc GetPDFDocument()
        {
            return this.pdf_doc_;
        }

        public bool HasLoadDocument()
        {
            return is_load_document_;
        }

        public string GetFilePath()
        {
            return this.file_path_;
        }

        public void UpdateCurPage(int index)
        {
            this.current_page_index_ = index;
        }

        public int GetCurPage()
        {
            return current_page_index_;
        }

        public int GetPageCount()
        {
            return total_page_count_;
        }

        public bool IsDynamicXFA()
        {
            return is_dynamic_xfa_;
        }

        public foxit.pdf.interform.Filler GetFormFiller()
        {
            return this.form_filler_;
        }

        public foxit.pdf.interform.Form GetForm()
        {
            return pdf_form_;
        }

        public void UpdatePageCount()
        {
            if (!is_dynamic_xfa_)
                this.total_page_count_ = this.GetPDFDocument().GetPageCount();
        }

        /// <summary>
        /// An index outside 0 to total_page_count_ - 1 gives null. An in-range index assumes
        /// UpdatePDFPages has added that key. Otherwise the dictionary lookup throws.
        /// </summary>
        public PDFReaderPage GetPage(int page_index)
        {
            if ((page_index < 0) || (page_index >= total_page_count_))
                return null;
            PDFReaderPage reader_page = reader_page_list_[page_index];
            return reader_page;
        }

        public bool GetCharIndexByPoint(PointF page_point, int page_index, ref int char_index)
        {
            PDFReaderPage reader_page = GetPage(page_index);

            // -1 stands both for a missing page and for no character at the point.
            char_index = (null != reader_page) ? reader_page.GetCharIndexByPoint(page_point) : -1;

            if (-1 != char_index)
                return true;
            return false;
        }

        /// <summary>
        /// The zoomed total height plus one gap above each page and one below the last, so n + 1
        /// gaps in all. For example, real_height_ 2200 at zoom 1.5 with 3 pages and a gap of 6
        /// gives 3300 + 24 = 3324.
        /// </summary>
        public float GetRealHeight(float zoom)
        {
            return real_height_ * zoom + (total_page_count_ + 1) * page_space_;
        }

        public float GetRealWidth(float zoom)
        {
            // The widest page, zoomed, with one gap on the left and one on the right.
            return real_width * zoom + 2 * page_space_;
        }

        public int GetPageShadowWidth()
        {
            return page_shadow_width_;
        }

        /// <summary>
        /// Returns the height of the first count pages, zoomed, with one gap before each page.
        /// count is clamped to the page count, and zero or less gives 0. With the table 800, 1600,
        /// 2200, a count of 2 and a zoom of 1, this gives 1600 + 2*6 = 1612.
        /// </summary>
        public float GetPagesRealHeight(int count, float zoom)
        {
            if (count >= total_page_count_)
            {
                count = total_page_count_;
            }
            if (count <= 0)
            {
                return 0;
            }
            return pagesRealHeightArr[count - 1] * zoom + count * page_space_;
        }

        public int GetPageSpace()
        {
            return this.page_space_;
        }

        public bool IsModified()
        {
            return is_modified_;
        }

        public void SetModifiedFlag(bool is_modified = true)
        {
            if (is_modified != is_modified_)
            {
                is_modified_ = is_modified;
            }
        }

        public void Save()
        {
        }

        public void SaveAs()
        {

        }

        /// <summary>
        /// Keyed by page index 0 to n-1, filled only by UpdatePDFPages.
        /// </summary>
        private Dictionary<int, PDFReaderPage> reader_page_list_ = new Dictionary<int, PDFReaderPage>();
        private const int default_page_space_ = 6;
        private int page_space_ = default_page_space_;
        private int page_shadow_width_ = 4;
        private bool is_init_pages_ = false;
        private bool is_load_document_ = false;
        private PDFDoc pdf_doc_ = null;
        private Form pdf_form_ = null;
        private Filler form_filler_ = null;
        private string file_path_;
        private string password_;
        private int total_page_count_ = 0;
        private float real_height_ = 0.0f;
        private float real_width = 0.0f;
        private int current_page_index_;

        private bool is_dynamic_xfa_ = false;
        private bool is_modified_ = false;

        /// <summary>
        /// Running vertical extents built by UpdatePDFPages and read by GetPagesRealHeight. It is
        /// null until UpdatePDFPages first runs.
        /// </summary>
        float[] pagesRealHeightArr;
    }

    public struct TextRectInfo
    {
        public RectF text_rect { get; set; }
        public Rotation baseline_rotation { get; set; }
    }
}
