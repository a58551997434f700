/*
 * Two geometric helpers on PointF: a cubic Bézier evaluator built from repeated linear
 * interpolation, and an angular sort of points around the centre returned by GetCenterOfGravity.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using GlintPulilAnalyzerLib;

namespace GlintPupilAnalyzerLibV2
{
    class CurveApproximation
    {
        #region BEZIER APPROXIMATION
        /// <summary>
        /// Metodo di Bezier
        /// </summary>
        /// <param name="a">PuntoA</param>
        /// <param name="b">PuntoB</param>
        /// <param name="c">PuntoC</param>
        /// <param name="d">PuntoD</param>
        /// <param name="t">Parametro anisotropico variabile da 0 a 1</param>
        /// <returns></returns>
        public static PointF GetBezierPoint(PointF a, PointF b, PointF c, PointF d, double t)
        {
            // De Casteljau evaluation: three lerps on the control polygon, then two, then one;
            // a=(0,0), b=(0,1), c=(1,1), d=(1,0) at t=0.5 give (0.5,0.75), t=0 returns a and t=1
            // returns d.
            PointF ab = lerp(a, b, t);
            PointF bc = lerp(b, c, t);
            PointF cd = lerp(c, d, t);

            PointF abbc = lerp(ab, bc, t);
            PointF bccd = lerp(bc, cd, t);
            PointF dest = lerp(abbc, bccd, t);

            return dest;
        }


        /// <summary>
        /// Interpolazione lineare tra due punti
        /// </summary>
        /// <param name="a">PuntoA</param>
        /// <param name="b">PuntoB</param>
        /// <param name="t">Parametro variabile da 0 a 1</param>
        /// <returns></returns>
        private static PointF lerp(PointF a, PointF b, double t)
        {
            // Computed in double and then cast; a t outside 0 to 1 extrapolates beyond the
            // segment.
            PointF c = new PointF { X = (float)(a.X + (b.X - a.X) * t), Y = (float)(a.Y + (b.Y - a.Y) * t) };
            return c;
        }
        #endregion


        /// <summary>
        /// Metodo che ordina un insieme di punti per senso orario o antiorario
        /// </summary>
        /// <param name="points">Insieme dei punti</param>
        /// <param name="clockwise">Definisce se sono ordinati in senso orario o antiorario</param>
        /// <returns></returns>
        public static List<PointF> ClockwiseSort(List<PointF> points , bool clockwise = true)
        {
            PointF center = points.GetCenterOfGravity();

            // Atan2 takes (dx, dy) here, so the angle is measured from the +Y axis toward +X;
            // ascending order goes clockwise in a Y-up frame, starting next to -Y, and points at
            // equal angles keep their input order.
            if (clockwise)
                return points.OrderBy(x => Math.Atan2(x.X - center.X, x.Y - center.Y)).ToList();
            else
                return points.OrderByDescending(x => Math.Atan2(x.X - center.X, x.Y - center.Y)).ToList();
        }
    }
}
