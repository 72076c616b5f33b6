/*
 * Makes smooth curves through a sequence of points. CardinalSpline walks each pair of neighboring
 * points and builds a cubic Bézier between them with InterpolateCardinalSpline, using the points
 * on either side to set the control points. It then samples that curve with InterpolateBezier.
 * Vec2 supplies vector arithmetic and converts implicitly to and from PointF, so the formulas can
 * be written on PointF values. The output keeps every input point, with the sampled points placed
 * between them.
 */
using System.Runtime.InteropServices;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System;

namespace BookCore.Util
{
    static class Spline
    {
        [StructLayout(LayoutKind.Sequential)]
        [DebuggerDisplay("({X},{Y})")]
        public struct Vec2
        {
            public float X, Y;

            public Vec2(float x, float y)
            {
                X = x;
                Y = y;
            }

            public static implicit operator PointF(Vec2 v)
            {
                return new PointF(v.X, v.Y);
            }

            public static implicit operator Vec2 (PointF p)
            {
                return new Vec2(p.X, p.Y);
            }

            public static Vec2 operator +(Vec2 v1, Vec2 v2)
            {
                return new Vec2(v1.X + v2.X, v1.Y + v2.Y);
            }

            public static Vec2 operator -(Vec2 v1, Vec2 v2)
            {
                return new Vec2(v1.X - v2.X, v1.Y - v2.Y);
            }

            public static Vec2 operator *(Vec2 v, float f)
            {
                return new Vec2(v.X * f, v.Y * f);
            }

            public static Vec2 operator /(Vec2 v, float f)
            {
                return new Vec2(v.X / f, v.Y / f);
            }
        }

        /// <summary>
        /// Samples are taken at t = (i+1)/(samples+1), so the endpoints t = 0 and t = 1 are left
        /// out. For example, samples = 3 gives t = 0.25, 0.5 and 0.75. A samples value of 0 gives
        /// an empty array.
        /// </summary>
        public static PointF[] InterpolateBezier(PointF p0, PointF p1, PointF p2, PointF p3, int samples)
        {
            var results = new PointF[samples];

            for (int i = 0; i < samples; ++i)
            {
                float t = (i + 1f) / (samples + 1f);

                results[i] = (Vec2)p0 * (1 - t) * (1 - t) * (1 - t) + (Vec2)p1 * (3 * (1 - t) * (1 - t) * t) + (Vec2)p2 * (3 * (1 - t) * (t * t)) + (Vec2)p3 * (t * t * t);
            }

            return results;
        }

        public static PointF[] InterpolateCardinalSpline(PointF p0, PointF p1, PointF p2, PointF p3, int samples)
        {
            // Each control point moves one sixth of the chord between the neighboring points away
            // from its endpoint. For example, p0 = (0,0), p1 = (6,0) and p2 = (12,6) give control1
            // = (6,0) + (12,6)/6 = (8,1).
            Vec2 control1 = ((Vec2)p2 - (Vec2)p0) * 0.16666666666666666666666666666667f + p1;
            Vec2 control2 = ((Vec2)p1 - (Vec2)p3) * 0.16666666666666666666666666666667f + p2;

            return Spline.InterpolateBezier(p1, control1, control2, p2, samples);
        }

        /// <summary>
        /// The first and last segments reuse the end point as the missing neighbor, through the Max
        /// and Min clamps. n points give (n-1)*(samplesInSegment+1)+1 results. One point gives just
        /// that point, and an empty array throws IndexOutOfRangeException at the final Add.
        /// </summary>
        public static PointF[] CardinalSpline(PointF[] points, int samplesInSegment)
        {
            List<PointF> results = new List<PointF>();

            for (int i = 0; i < points.Length - 1; ++i)
            {
                results.Add(points[i]);
                results.AddRange(
                        InterpolateCardinalSpline(
                            points[Math.Max(i - 1, 0)],
                            points[i],
                            points[i + 1],
                            points[Math.Min(i + 2, points.Length - 1)],
                            samplesInSegment
                            )
                    );
            }

            results.Add(points[points.Length - 1]);

            return results.ToArray();
        }
    }
}
