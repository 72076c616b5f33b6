// Stand-in for the Foxit PDF SDK for .NET (namespace foxit.common.fxcrt): points, rectangles and
// 2D matrices, computed for real.
using System;

namespace foxit.common.fxcrt
{
    public class PointF
    {
        public PointF()
        {
        }

        public PointF(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float x { get; set; }
        public float y { get; set; }

        public void Set(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class RectF
    {
        public RectF(float left, float bottom, float right, float top)
        {
            this.left = left;
            this.bottom = bottom;
            this.right = right;
            this.top = top;
        }

        public float left { get; set; }
        public float bottom { get; set; }
        public float right { get; set; }
        public float top { get; set; }

        public void Transform(Matrix2D matrix)
        {
            matrix.TransformRect(this);
        }

        public void Normalize()
        {
            if (left > right) { float t = left; left = right; right = t; }
            if (bottom > top) { float t = bottom; bottom = top; top = t; }
        }

        public bool Contains(RectF other)
        {
            return other.left >= left && other.right <= right && other.bottom >= bottom && other.top <= top;
        }
    }

    /// <summary>
    /// x' = a*x + c*y + e, y' = b*x + d*y + f.
    /// </summary>
    public class Matrix2D
    {
        internal float a = 1, b, c, d = 1, e, f;

        public Matrix2D()
        {
        }

        internal Matrix2D(float a, float b, float c, float d, float e, float f)
        {
            this.a = a; this.b = b; this.c = c; this.d = d; this.e = e; this.f = f;
        }

        public void SetReverse(Matrix2D m)
        {
            float det = m.a * m.d - m.b * m.c;
            a = m.d / det;
            b = -m.b / det;
            c = -m.c / det;
            d = m.a / det;
            e = (m.c * m.f - m.d * m.e) / det;
            f = (m.b * m.e - m.a * m.f) / det;
        }

        public void TransformPoint(ref float x, ref float y)
        {
            float tx = a * x + c * y + e;
            y = b * x + d * y + f;
            x = tx;
        }

        /// <summary>
        /// The rect becomes the normalized bounding box of its four transformed corners.
        /// </summary>
        public void TransformRect(RectF rect)
        {
            float[] xs = { rect.left, rect.right, rect.left, rect.right };
            float[] ys = { rect.bottom, rect.bottom, rect.top, rect.top };
            for (int i = 0; i < 4; i++)
                TransformPoint(ref xs[i], ref ys[i]);
            rect.left = Math.Min(Math.Min(xs[0], xs[1]), Math.Min(xs[2], xs[3]));
            rect.right = Math.Max(Math.Max(xs[0], xs[1]), Math.Max(xs[2], xs[3]));
            rect.bottom = Math.Min(Math.Min(ys[0], ys[1]), Math.Min(ys[2], ys[3]));
            rect.top = Math.Max(Math.Max(ys[0], ys[1]), Math.Max(ys[2], ys[3]));
        }
    }
}
