// Stand-in for the Foxit PDF SDK for .NET (namespace foxit.pdf): the document, its pages and bookmarks.
// Reading hands on to PDFsharp (password-protected files, page sizes and dictionaries, the book's own
// annotations, outlines). Annotations added or removed live in memory on their page; the file is never
// written. Parsing only marks a page parsed: there is no content analysis, so the content box is the page box.
using System;
using System.Collections.Generic;
using System.IO;
using foxit.common;
using foxit.common.fxcrt;
using foxit.fdf;
using foxit.pdf.annots;
using foxit.pdf.objects;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace foxit.pdf
{
    public class PDFDoc : IDisposable
    {
        public enum DataType
        {
            e_Forms = 1,
            e_Annots = 2,
            e_Links = 4
        }

        private readonly string path_;
        internal PdfDocument document_;
        private PageState[] pages_;

        public PDFDoc(string path)
        {
            path_ = path;
        }

        /// <summary>
        /// e_ErrFile for a missing file, e_ErrFormat for a file that is not a readable PDF,
        /// e_ErrPassword for a wrong password.
        /// </summary>
        public ErrorCode LoadW(string password)
        {
            if (!File.Exists(path_))
                return ErrorCode.e_ErrFile;
            if (PdfReader.TestPdfFile(path_) == 0)
                return ErrorCode.e_ErrFormat;
            try
            {
                // The provider is asked only when the password fails; aborting makes Open return null.
                document_ = PdfReader.Open(path_, password, PdfDocumentOpenMode.Import, args => args.Abort = true);
            }
            catch (Exception)
            {
                return ErrorCode.e_ErrFormat;
            }
            if (document_ == null)
                return ErrorCode.e_ErrPassword;
            pages_ = new PageState[document_.PageCount];
            return ErrorCode.e_ErrSuccess;
        }

        /// <summary>
        /// The stand-in has no JavaScript engine: there is nothing to run.
        /// </summary>
        public void DoJSOpenAction()
        {
        }

        public bool IsEmpty()
        {
            return document_ == null;
        }

        public int GetPageCount()
        {
            return document_.PageCount;
        }

        public PDFPage GetPage(int index)
        {
            return new PDFPage(GetPageState(index));
        }

        /// <summary>
        /// An empty bookmark when the book has no outline.
        /// </summary>
        public Bookmark GetRootBookmark()
        {
            return new Bookmark(this, PDFObject.Resolve(document_.Internals.Catalog.Elements["/Outlines"]) as PdfDictionary);
        }

        /// <summary>
        /// Adds the FDF's annotations to their pages; the range is always every page.
        /// </summary>
        public bool ImportFromFDF(FDFDoc fdf, int types, Range page_range)
        {
            if ((types & (int)DataType.e_Annots) == 0)
                return true;
            foreach (Annot.State annot in fdf.annots_)
            {
                if (annot.page_index_ >= 0 && annot.page_index_ < pages_.Length)
                    GetPageState(annot.page_index_).GetAnnots().Add(annot);
            }
            return true;
        }

        public bool ExportAnnotToFDF(Annot annot, FDFDoc fdf)
        {
            fdf.annots_.Add(annot.state_);
            return true;
        }

        public void Dispose()
        {
            if (document_ != null)
                document_.Dispose();
        }

        internal PageState GetPageState(int index)
        {
            if (pages_[index] == null)
                pages_[index] = new PageState(index, document_.Pages[index]);
            return pages_[index];
        }
    }

    /// <summary>
    /// One page's state, shared by every PDFPage handle on it.
    /// </summary>
    internal class PageState
    {
        internal readonly int index_;
        internal readonly PdfPage page_;
        internal bool parsed_;
        private List<Annot.State> annots_;

        internal PageState(int index, PdfPage page)
        {
            index_ = index;
            page_ = page;
        }

        /// <summary>
        /// The book's own annotations are read on first use; later changes stay in this list.
        /// </summary>
        internal List<Annot.State> GetAnnots()
        {
            if (annots_ == null)
            {
                annots_ = new List<Annot.State>();
                PdfArray array = PDFObject.Resolve(page_.Elements["/Annots"]) as PdfArray;
                if (array != null)
                {
                    foreach (PdfItem item in array.Elements)
                    {
                        PdfDictionary dict = PDFObject.Resolve(item) as PdfDictionary;
                        if (dict != null)
                            annots_.Add(new Annot.State(dict, index_));
                    }
                }
            }
            return annots_;
        }

        /// <summary>
        /// The crop box, or the media box when there is none.
        /// </summary>
        internal RectF GetBox()
        {
            PdfRectangle box = page_.Elements.ContainsKey("/CropBox") ? page_.Elements.GetRectangle("/CropBox") : page_.MediaBox;
            RectF rect = new RectF((float)box.X1, (float)box.Y1, (float)box.X2, (float)box.Y2);
            rect.Normalize();
            return rect;
        }
    }

    public class PDFPage : IDisposable
    {
        public enum CalcMarginMode
        {
            e_CalcContentsBox = 0
        }

        internal readonly PageState state_;

        internal PDFPage(PageState state)
        {
            state_ = state;
        }

        public bool IsEmpty()
        {
            return state_ == null;
        }

        public bool IsParsed()
        {
            return state_.parsed_;
        }

        public Progressive StartParse(int flags, PauseCallback pause, bool is_reparse)
        {
            state_.parsed_ = true;
            return null;
        }

        public float GetWidth()
        {
            RectF box = state_.GetBox();
            return box.right - box.left;
        }

        public float GetHeight()
        {
            RectF box = state_.GetBox();
            return box.top - box.bottom;
        }

        /// <summary>
        /// Maps page space (points, origin bottom-left of the page box) onto the device rectangle
        /// [left, top, width, height] (pixels, Y down), turned clockwise by rotate.
        /// </summary>
        public Matrix2D GetDisplayMatrix(int left, int top, int width, int height, Rotation rotate)
        {
            RectF box = state_.GetBox();
            float pw = box.right - box.left;
            float ph = box.top - box.bottom;
            Matrix2D m;
            switch (rotate)
            {
                case Rotation.e_Rotation90:
                    m = new Matrix2D(0, height / pw, width / ph, 0, left, top);
                    break;
                case Rotation.e_Rotation180:
                    m = new Matrix2D(-width / pw, 0, 0, height / ph, left + width, top);
                    break;
                case Rotation.e_Rotation270:
                    m = new Matrix2D(0, -height / pw, -width / ph, 0, left + width, top + height);
                    break;
                default:
                    m = new Matrix2D(width / pw, 0, 0, -height / ph, left, top + height);
                    break;
            }
            // Move the box origin onto (0, 0) first.
            m.e -= m.a * box.left + m.c * box.bottom;
            m.f -= m.b * box.left + m.d * box.bottom;
            return m;
        }

        public PDFDictionary GetDict()
        {
            return new PDFDictionary(state_.page_);
        }

        public int GetAnnotCount()
        {
            return state_.GetAnnots().Count;
        }

        public Annot GetAnnot(int index)
        {
            return new Annot(state_.GetAnnots()[index]);
        }

        public Annot AddAnnot(Annot.Type type, RectF rect)
        {
            Annot.State annot = new Annot.State(type, rect, state_.index_);
            state_.GetAnnots().Add(annot);
            return new Annot(annot);
        }

        public bool RemoveAnnot(Annot annot)
        {
            return state_.GetAnnots().Remove(annot.state_);
        }

        /// <summary>
        /// Without content analysis the content box is the page box.
        /// </summary>
        public RectF CalcContentBBox(CalcMarginMode mode)
        {
            return state_.GetBox();
        }

        public void Dispose()
        {
        }
    }

    public class Bookmark : IDisposable
    {
        private readonly PDFDoc doc_;
        private readonly PdfDictionary dict_;

        internal Bookmark(PDFDoc doc, PdfDictionary dict)
        {
            doc_ = doc;
            dict_ = dict;
        }

        public bool IsEmpty()
        {
            return dict_ == null;
        }

        public Bookmark GetFirstChild()
        {
            return new Bookmark(doc_, PDFObject.Resolve(dict_.Elements["/First"]) as PdfDictionary);
        }

        public Bookmark GetNextSibling()
        {
            return new Bookmark(doc_, PDFObject.Resolve(dict_.Elements["/Next"]) as PdfDictionary);
        }

        /// <summary>
        /// The /Dest array, or the /D array of a GoTo action; empty otherwise (named destinations
        /// are not looked up).
        /// </summary>
        public Destination GetDestination()
        {
            PdfItem dest = PDFObject.Resolve(dict_.Elements["/Dest"]);
            PdfDictionary action = PDFObject.Resolve(dict_.Elements["/A"]) as PdfDictionary;
            if (dest == null && action != null && action.Elements.GetName("/S") == "/GoTo")
                dest = PDFObject.Resolve(action.Elements["/D"]);
            return new Destination(dest as PdfArray);
        }

        public string GetTitle()
        {
            return dict_.Elements.GetString("/Title");
        }

        public void Dispose()
        {
        }
    }

    public class Destination : IDisposable
    {
        private readonly PdfArray array_;

        internal Destination(PdfArray array)
        {
            array_ = array;
        }

        public bool IsEmpty()
        {
            return array_ == null || array_.Elements.Count == 0;
        }

        /// <summary>
        /// 0-based index of the destination page, -1 when it is not a page of doc.
        /// </summary>
        public int GetPageIndex(PDFDoc doc)
        {
            PdfItem page = array_.Elements[0];
            if (page is PdfInteger)
                return ((PdfInteger)page).Value;
            page = PDFObject.Resolve(page);
            for (int i = 0; i < doc.document_.PageCount; i++)
            {
                if (ReferenceEquals(doc.document_.Pages[i], page))
                    return i;
            }
            return -1;
        }

        public void Dispose()
        {
        }
    }
}
