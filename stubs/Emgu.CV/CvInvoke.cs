// Stand-in for Emgu.CV's CvInvoke: each call the callers make, handed on to OpenCvSharp's Cv2.
using System.Drawing;
using System.Linq;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Emgu.Util;
using Cv2 = OpenCvSharp.Cv2;
using CvMat = OpenCvSharp.Mat;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        /// <summary>
        /// UseOpenCL here only stores the flag. In Emgu.CV, setting it turns OpenCL use in OpenCV
        /// on or off.
        /// </summary>
        public static bool UseOpenCL { get; set; }
        public static bool UseOptimized { set => Cv2.SetUseOptimized(value); }

        private static CvMat In(UnmanagedObject a) => a?.Cv;
        private static OpenCvSharp.Point2f[] P2f(PointF[] p) => p.Select(q => new OpenCvSharp.Point2f(q.X, q.Y)).ToArray();
        private static PointF[] PF(OpenCvSharp.Point2f[] p) => p.Select(q => new PointF(q.X, q.Y)).ToArray();
        private static OpenCvSharp.Size Sz(Size s) => new OpenCvSharp.Size(s.Width, s.Height);
        
        public static void Add(UnmanagedObject src1, UnmanagedObject src2, UnmanagedObject dst, UnmanagedObject mask = null) => Cv2.Add(src1.Cv, src2.Cv, dst.Cv, In(mask));
        public static void Subtract(UnmanagedObject src1, UnmanagedObject src2, UnmanagedObject dst) => Cv2.Subtract(src1.Cv, src2.Cv, dst.Cv);
        public static void Multiply(UnmanagedObject src1, UnmanagedObject src2, UnmanagedObject dst, double scale) => Cv2.Multiply(src1.Cv, src2.Cv, dst.Cv, scale);
        public static void BitwiseAnd(UnmanagedObject src1, UnmanagedObject src2, UnmanagedObject dst) => Cv2.BitwiseAnd(src1.Cv, src2.Cv, dst.Cv);
        public static void BitwiseOr(UnmanagedObject src1, UnmanagedObject src2, UnmanagedObject dst) => Cv2.BitwiseOr(src1.Cv, src2.Cv, dst.Cv);
        public static void InRange(UnmanagedObject src, UnmanagedObject lower, UnmanagedObject upper, UnmanagedObject dst) => Cv2.InRange(src.Cv, lower.Cv, upper.Cv, dst.Cv);
        public static int CountNonZero(UnmanagedObject arr) => Cv2.CountNonZero(arr.Cv);
        /// <summary>
        /// Only the first channel's mean is returned, in V0. Emgu.CV returns the mean of every
        /// channel.
        /// </summary>
        public static MCvScalar Mean(UnmanagedObject src) { return new MCvScalar(Cv2.Mean(src.Cv).Val0); }

        public static void MinMaxLoc(UnmanagedObject arr, ref double minVal, ref double maxVal, ref Point minLoc, ref Point maxLoc, UnmanagedObject mask = null)
        {
            Cv2.MinMaxLoc(arr.Cv, out minVal, out maxVal, out OpenCvSharp.Point min, out OpenCvSharp.Point max, In(mask));
            minLoc = new Point(min.X, min.Y);
            maxLoc = new Point(max.X, max.Y);
        }

        public static double Threshold(UnmanagedObject src, UnmanagedObject dst, double threshold, double maxValue, ThresholdType type) => Cv2.Threshold(src.Cv, dst.Cv, threshold, maxValue, (OpenCvSharp.ThresholdTypes)type);
        public static void EqualizeHist(UnmanagedObject src, UnmanagedObject dst) => Cv2.EqualizeHist(src.Cv, dst.Cv);
        public static void Flip(UnmanagedObject src, UnmanagedObject dst, FlipType flipType) => Cv2.Flip(src.Cv, dst.Cv, (OpenCvSharp.FlipMode)flipType);
        public static void Resize(UnmanagedObject src, UnmanagedObject dst, Size dsize, double fx, double fy, Inter interpolation) => Cv2.Resize(src.Cv, dst.Cv, Sz(dsize), fx, fy, (OpenCvSharp.InterpolationFlags)interpolation);
        public static void BilateralFilter(UnmanagedObject src, UnmanagedObject dst, int diameter, double sigmaColor, double sigmaSpace) => Cv2.BilateralFilter(src.Cv, dst.Cv, diameter, sigmaColor, sigmaSpace);
        public static void MedianBlur(UnmanagedObject src, UnmanagedObject dst, int ksize) => Cv2.MedianBlur(src.Cv, dst.Cv, ksize);
        public static void GaussianBlur(UnmanagedObject src, UnmanagedObject dst, Size ksize, double sigmaX, double sigmaY = 0, BorderType borderType = BorderType.Reflect101) => Cv2.GaussianBlur(src.Cv, dst.Cv, Sz(ksize), sigmaX, sigmaY, (OpenCvSharp.BorderTypes)borderType);
        /// <summary>
        /// Every channel is drawn with color.V0, because MCvScalar here holds one value. Emgu.CV
        /// passes all four components of the colour.
        /// </summary>
        public static void Rectangle(UnmanagedObject img, Rectangle rect, MCvScalar color, int thickness) => Cv2.Rectangle(img.Cv, new OpenCvSharp.Rect(rect.X, rect.Y, rect.Width, rect.Height), OpenCvSharp.Scalar.All(color.V0), thickness);
        public static double Invert(UnmanagedObject src, UnmanagedObject dst, DecompMethod method) => Cv2.Invert(src.Cv, dst.Cv, (OpenCvSharp.DecompTypes)method);
        public static void Gemm(UnmanagedObject src1, UnmanagedObject src2, double alpha, UnmanagedObject src3, double beta, UnmanagedObject dst) => Cv2.Gemm(src1.Cv, src2.Cv, alpha, src3.Cv, beta, dst.Cv);

        public static void FindContours(UnmanagedObject image, VectorOfVectorOfPoint contours, UnmanagedObject hierarchy, RetrType mode, ChainApproxMethod method, Point offset = default)
        {
            // The hierarchy argument is never written, because OpenCvSharp's hierarchy output is
            // discarded. Emgu.CV fills hierarchy with the contour tree.
            Cv2.FindContours(image.Cv, out OpenCvSharp.Point[][] found, out _, (OpenCvSharp.RetrievalModes)mode, (OpenCvSharp.ContourApproximationModes)method, new OpenCvSharp.Point(offset.X, offset.Y));
            contours.Contours = found.Select(c => c.Select(p => new Point(p.X, p.Y)).ToArray()).ToArray();
        }

        public static double ContourArea(UnmanagedObject contour, bool oriented = false) => Cv2.ContourArea(contour.Cv, oriented);
        public static double ArcLength(UnmanagedObject curve, bool isClosed) => Cv2.ArcLength(curve.Cv, isClosed);
        public static Rectangle BoundingRectangle(UnmanagedObject points) { var r = Cv2.BoundingRect(points.Cv); return new Rectangle(r.X, r.Y, r.Width, r.Height); }
        public static bool IsContourConvex(UnmanagedObject contour) => Cv2.IsContourConvex(contour.Cv);
        public static void ApproxPolyDP(UnmanagedObject curve, UnmanagedObject approxCurve, double epsilon, bool closed) => Cv2.ApproxPolyDP(curve.Cv, approxCurve.Cv, epsilon, closed);
        public static double MatchShapes(UnmanagedObject contour1, UnmanagedObject contour2, ContoursMatchType method, double parameter = 0) => Cv2.MatchShapes(contour1.Cv, contour2.Cv, (OpenCvSharp.ShapeMatchModes)method, parameter);
        public static double PointPolygonTest(UnmanagedObject contour, PointF pt, bool measureDist) => Cv2.PointPolygonTest(contour.Cv, new OpenCvSharp.Point2f(pt.X, pt.Y), measureDist);
        public static PointF[] ConvexHull(PointF[] points, bool clockwise) => PF(Cv2.ConvexHull(P2f(points), clockwise));
        public static void ConvexHull(UnmanagedObject points, UnmanagedObject hull, bool clockwise, bool returnPoints) => Cv2.ConvexHull(points.Cv, hull.Cv, clockwise, returnPoints);

        public static MCvMoments Moments(UnmanagedObject arr, bool binaryImage = false)
        {
            var m = Cv2.Moments(arr.Cv, binaryImage);
            // Only M00, M10 and M01 are kept, so the other moments OpenCV computes are dropped.
            // Emgu.CV's MCvMoments carries all of them.
            return new MCvMoments { M00 = m.M00, M10 = m.M10, M01 = m.M01 };
        }

        public static CircleF MinEnclosingCircle(PointF[] points)
        {
            Cv2.MinEnclosingCircle(P2f(points), out OpenCvSharp.Point2f center, out float radius);
            return new CircleF(new PointF(center.X, center.Y), radius);
        }

        public static RotatedRect FitEllipse(UnmanagedObject points)
        {
            var r = Cv2.FitEllipse(points.Cv);
            return new RotatedRect(new PointF(r.Center.X, r.Center.Y), new SizeF(r.Size.Width, r.Size.Height), r.Angle);
        }

        public static Mat FindHomography(PointF[] srcPoints, PointF[] dstPoints, HomographyMethod method, double ransacReprojThreshold)
            => new Mat(Cv2.FindHomography(srcPoints.Select(p => new OpenCvSharp.Point2d(p.X, p.Y)), dstPoints.Select(p => new OpenCvSharp.Point2d(p.X, p.Y)), (OpenCvSharp.HomographyMethods)method, ransacReprojThreshold));

        public static Mat GetPerspectiveTransform(PointF[] src, PointF[] dest) => new Mat(Cv2.GetPerspectiveTransform(P2f(src), P2f(dest)));
        public static PointF[] PerspectiveTransform(PointF[] src, UnmanagedObject mat) => PF(Cv2.PerspectiveTransform(P2f(src), mat.Cv));
    }
}
