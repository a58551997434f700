/*
 * Two geometry helpers: one computes a point on a cubic Bezier curve by repeated linear
 * interpolation, and the other sorts points by angle around their centre.
 */
using Emgu.CV;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GlintPulilAnalyzerLib
{
    class CurveApproximation
    {
        /// <summary>
        /// Uses three rounds of lerp. For example, a (0,0), b (0,1), c (1,1) and d (1,0) at t 0.5
        /// give ab (0,0.5), bc (0.5,1), cd (1,0.5), then (0.25,0.75) and (0.75,0.75), and finally
        /// (0.5,0.75).
        /// </summary>
        public static PointF GetBezierPoint(PointF a, PointF b, PointF c, PointF d, double t)
        {
            PointF ab = lerp(a, b, t);
            PointF bc = lerp(b, c, t);
            PointF cd = lerp(c, d, t);
            PointF abbc = lerp(ab, bc, t);
            PointF bccd = lerp(bc, cd, t);
            PointF dest = lerp(abbc, bccd, t);
            return dest;
        }

        /// <summary>
        /// A t outside 0 to 1 extrapolates beyond a or b instead of being clamped.
        /// </summary>
        private static PointF lerp(PointF a, PointF b, double t)
        {
            return new PointF()
            {
                X = (float)(a.X + (b.X - a.X) * t),
                Y = (float)(a.Y + (b.Y - a.Y) * t)
            };
        }

        public static List<PointF> ClockwiseSort(List<PointF> points, bool clockwise = true)
        {
            var center = Utils.GetCenterOfGravity(points);

            // The angle is Atan2(dx, dy), measured from the +Y direction towards +X, so a point
            // straight along +X from the centre sorts at π/2. The centre is whatever
            // Utils.GetCenterOfGravity returns.
            if (clockwise)
                return points.OrderBy(x => Math.Atan2(x.X - center.X, x.Y - center.Y))
                             .ToList();
            else
                return points.OrderByDescending(x => Math.Atan2(x.X - center.X, x.Y - center.Y))
                             .ToList();
        }
    }
}
