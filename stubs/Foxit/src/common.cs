// Stand-in for the Foxit PDF SDK for .NET (namespace foxit.common): error codes, rotation, images,
// dates, ink paths, page ranges and the page renderer. The renderer draws no page content: a page
// renders blank, with only its annotations drawn on it: Screen images (resource icons) in their rects
// and Ink strokes with their colour and width.
using System.Collections.Generic;
using foxit.common.fxcrt;
using foxit.pdf;
using foxit.pdf.annots;

namespace foxit.common
{
    public enum ErrorCode
    {
        e_ErrSuccess = 0,
        e_ErrFile = 1,
        e_ErrFormat = 2,
        e_ErrPassword = 3
    }

    public enum Rotation
    {
        e_Rotation0 = 0,
        e_Rotation90 = 1,
        e_Rotation180 = 2,
        e_Rotation270 = 3
    }

    /// <summary>
    /// An icon image; nothing draws it, as the renderer is not rebuilt.
    /// </summary>
    public class Image
    {
        public Image()
        {
        }

        public bool AddFrame(System.Drawing.Bitmap bitmap)
        {
            return true;
        }
    }

    public class DateTime
    {
        internal System.DateTime value_;

        private DateTime(System.DateTime value)
        {
            value_ = value;
        }

        public static DateTime GetLocalTime()
        {
            return new DateTime(System.DateTime.Now);
        }

        public DateTime ToUTCTime()
        {
            return new DateTime(value_.ToUniversalTime());
        }
    }

    /// <summary>
    /// Points in page space; a MoveTo starts a new stroke, a LineTo extends it.
    /// </summary>
    public class Path : System.IDisposable
    {
        internal List<PointF> points_ = new List<PointF>();
        internal List<bool> moves_ = new List<bool>();

        public Path()
        {
        }

        public int GetPointCount()
        {
            return points_.Count;
        }

        public bool MoveTo(PointF point)
        {
            return Add(point, true);
        }

        public bool LineTo(PointF point)
        {
            return Add(point, false);
        }

        public PointF GetPoint(int index)
        {
            return new PointF(points_[index].x, points_[index].y);
        }

        public void Dispose()
        {
        }

        internal bool Add(PointF point, bool move)
        {
            points_.Add(new PointF(point.x, point.y));
            moves_.Add(move);
            return true;
        }
    }

    /// <summary>
    /// An empty range stands for every page.
    /// </summary>
    public class Range
    {
        public Range()
        {
        }
    }

    public class PauseCallback
    {
    }

    public class Progressive
    {
    }

    public class Renderer
    {
        public Renderer(System.Drawing.Bitmap bitmap, bool is_rgb_order)
        {
        }

        /// <summary>
        /// The renderer is not rebuilt: nothing is drawn, so the page stays the blank bitmap of its
        /// size. Rendering finishes at once, so no Progressive is returned.
        /// </summary>
        public Progressive StartRender(PDFPage page, Matrix2D matrix, PauseCallback pause)
        {
            return null;
        }
    }
}
