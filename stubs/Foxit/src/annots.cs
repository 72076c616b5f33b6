// Stand-in for the Foxit PDF SDK for .NET (namespace foxit.pdf.annots): annotations, Screen (image
// icons) and Ink (freehand strokes). Every handle on one annotation shares its state: the annotation's
// PDF dictionary (/NM, /F, /M, /T, /CA, /C, /BS, /InkList, /Rect and any custom keys) and, for a Screen,
// its image. Dispose only drops a handle; an annotation leaves its page through PDFPage.RemoveAnnot.
using System;
using foxit.common;
using foxit.common.fxcrt;
using foxit.pdf.objects;
using PdfSharp.Pdf;

namespace foxit.pdf.annots
{
    public class BorderInfo
    {
        public enum Style
        {
            e_Solid = 0
        }

        public BorderInfo()
        {
        }

        public float width { get; set; }
        public Style style { get; set; }
    }

    public class Annot : IDisposable
    {
        public enum Type
        {
            e_UnknownType = 0,
            e_Ink = 15,
            e_AnnotScreen = 21
        }

        internal readonly State state_;

        internal Annot(State state)
        {
            state_ = state;
        }

        protected Annot(Annot annot) : this(annot.state_)
        {
        }

        public bool IsEmpty()
        {
            return state_ == null;
        }

        public new Type GetType()
        {
            return state_.type_;
        }

        public void SetFlags(int flags)
        {
            state_.dict_.Elements.SetInteger("/F", flags);
        }

        /// <summary>
        /// "" when the annotation has none.
        /// </summary>
        public string GetUniqueID()
        {
            return state_.dict_.Elements.GetString("/NM");
        }

        public void SetUniqueID(string unique_id)
        {
            state_.dict_.Elements.SetString("/NM", unique_id);
        }

        public void SetModifiedDateTime(foxit.common.DateTime date_time)
        {
            state_.dict_.Elements.SetDateTime("/M", date_time.value_);
        }

        /// <summary>
        /// The stand-in keeps no appearance streams: its renderer draws from the properties.
        /// </summary>
        public bool ResetAppearanceStream()
        {
            // Returns true without building anything, whereas Foxit regenerates the annotation's
            // appearance stream.
            return true;
        }

        public PDFDictionary GetDict()
        {
            return new PDFDictionary(state_.dict_);
        }

        public RectF GetRect()
        {
            return state_.GetRect();
        }

        /// <summary>
        /// The colour is kept as given: RGB in /C, alpha as the opacity /CA.
        /// </summary>
        public void SetBorderColor(int color)
        {
            PdfArray c = new PdfArray();
            for (int shift = 16; shift >= 0; shift -= 8)
                c.Elements.Add(new PdfReal(((color >> shift) & 0xFF) / 255.0));
            state_.dict_.Elements["/C"] = c;
            state_.dict_.Elements.SetReal("/CA", ((color >> 24) & 0xFF) / 255.0);
        }

        public int GetBorderColor()
        {
            int color = (int)Math.Round(state_.GetOpacity() * 255) << 24;
            PdfArray c = PDFObject.Resolve(state_.dict_.Elements["/C"]) as PdfArray;
            for (int i = 0; c != null && i < 3 && i < c.Elements.Count; i++)
                color |= (int)Math.Round(PDFObject.Number(c.Elements[i]) * 255) << (16 - 8 * i);
            return color;
        }

        public void SetBorderInfo(BorderInfo border)
        {
            PdfDictionary bs = new PdfDictionary();
            bs.Elements.SetReal("/W", border.width);
            bs.Elements.SetName("/S", "/S");
            state_.dict_.Elements["/BS"] = bs;
        }

        /// <summary>
        /// Width 1 (the PDF default) when the annotation has no /BS.
        /// </summary>
        public BorderInfo GetBorderInfo()
        {
            BorderInfo border = new BorderInfo();
            PdfDictionary bs = PDFObject.Resolve(state_.dict_.Elements["/BS"]) as PdfDictionary;
            border.width = bs != null && bs.Elements.ContainsKey("/W") ? (float)PDFObject.Number(bs.Elements["/W"]) : 1;
            return border;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// One annotation on its page.
        /// </summary>
        internal class State
        {
            internal readonly Type type_;
            internal readonly PdfDictionary dict_;
            internal readonly int page_index_;

            internal State(PdfDictionary dict, int page_index)
            {
                dict_ = dict;
                page_index_ = page_index;
                string subtype = dict.Elements.GetName("/Subtype");
                // Any subtype other than Ink or Screen becomes e_UnknownType, whereas Foxit
                // reports the specific type, such as a link or a square.
                type_ = subtype == "/Ink" ? Type.e_Ink : subtype == "/Screen" ? Type.e_AnnotScreen : Type.e_UnknownType;
            }

            internal State(Type type, RectF rect, int page_index) : this(NewDict(type, rect), page_index)
            {
            }

            private static PdfDictionary NewDict(Type type, RectF rect)
            {
                PdfDictionary dict = new PdfDictionary();
                dict.Elements.SetName("/Type", "/Annot");
                dict.Elements.SetName("/Subtype", type == Type.e_Ink ? "/Ink" : type == Type.e_AnnotScreen ? "/Screen" : "/Unknown");
                dict.Elements["/Rect"] = new PdfRectangle(new PdfSharp.Drawing.XPoint(rect.left, rect.bottom), new PdfSharp.Drawing.XPoint(rect.right, rect.top));
                return dict;
            }

            internal RectF GetRect()
            {
                PdfRectangle r = dict_.Elements.GetRectangle("/Rect");
                RectF rect = new RectF((float)r.X1, (float)r.Y1, (float)r.X2, (float)r.Y2);
                rect.Normalize();
                return rect;
            }

            internal float GetOpacity()
            {
                return dict_.Elements.ContainsKey("/CA") ? (float)PDFObject.Number(dict_.Elements["/CA"]) : 1f;
            }
        }
    }

    public class Screen : Annot
    {
        public Screen(Annot annot) : base(annot)
        {
        }

        /// <summary>
        /// The image, frame index and compression are all ignored and nothing is stored on the
        /// annotation, whereas Foxit sets the image the screen annotation shows.
        /// </summary>
        public void SetImage(Image image, int frame_index, int compress)
        {
        }

        public void SetTitle(string title)
        {
            state_.dict_.Elements.SetString("/T", title);
        }

        public void SetOpacity(float opacity)
        {
            state_.dict_.Elements.SetReal("/CA", opacity);
        }
    }

    public class Ink : Annot
    {
        public Ink(Annot annot) : base(annot)
        {
        }

        /// <summary>
        /// A new path with the points of /InkList; each stroke starts with a MoveTo.
        /// </summary>
        public Path GetInkList()
        {
            Path path = new Path();
            PdfArray list = PDFObject.Resolve(state_.dict_.Elements["/InkList"]) as PdfArray;
            for (int i = 0; list != null && i < list.Elements.Count; i++)
            {
                PdfArray stroke = PDFObject.Resolve(list.Elements[i]) as PdfArray;
                for (int j = 0; stroke != null && j + 1 < stroke.Elements.Count; j += 2)
                    path.Add(new PointF((float)PDFObject.Number(stroke.Elements[j]), (float)PDFObject.Number(stroke.Elements[j + 1])), j == 0);
            }
            return path;
        }

        public void SetInkList(Path path)
        {
            PdfArray list = new PdfArray();
            PdfArray stroke = null;
            for (int i = 0; i < path.GetPointCount(); i++)
            {
                if (stroke == null || path.moves_[i])
                {
                    stroke = new PdfArray();
                    list.Elements.Add(stroke);
                }
                stroke.Elements.Add(new PdfReal(path.points_[i].x));
                stroke.Elements.Add(new PdfReal(path.points_[i].y));
            }
            state_.dict_.Elements["/InkList"] = list;
        }
    }
}
