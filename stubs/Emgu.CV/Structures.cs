// Stand-in for Emgu.CV (Emgu.CV.CvEnum, Emgu.CV.Structure, Emgu.CV.Cvb): enums with OpenCV's values and the small structures the callers use.
using System;
using System.Drawing;

namespace Emgu.CV.CvEnum
{
    public enum DepthType { Cv8U = 0, Cv64F = 6 }
    public enum FlipType { Horizontal = 1 }
    public enum Inter { Cubic = 2 }
    public enum ThresholdType { Binary = 0, BinaryInv = 1, ToZero = 3 }
    public enum RetrType { List = 1, Ccomp = 2 }
    public enum ChainApproxMethod { ChainApproxNone = 1 }
    public enum ContoursMatchType { I1 = 1, I3 = 3 }
    public enum BorderType { Reflect101 = 4 }
    public enum DecompMethod { Eig = 2 }
    public enum HomographyMethod { LMEDS = 4 }
}

namespace Emgu.CV.Structure
{
    public interface IColor { MCvScalar MCvScalar { get; } }

    public struct Gray : IColor
    {
        public Gray(double intensity) { Intensity = intensity; }
        public double Intensity { get; set; }
        public MCvScalar MCvScalar => new MCvScalar(Intensity);
    }

    /// <summary>
    /// Holds one component, V0, where Emgu.CV's MCvScalar has V0 to V3.
    /// </summary>
    public struct MCvScalar
    {
        public double V0;
        public MCvScalar(double v0) { V0 = v0; }
    }

    public struct CircleF
    {
        public CircleF(PointF center, float radius) { Center = center; Radius = radius; }
        public PointF Center { get; set; }
        public float Radius { get; set; }
    }

    public struct Cross2DF
    {
        public Cross2DF(PointF center, float width, float height) { Center = center; Size = new SizeF(width, height); }
        public PointF Center { get; }
        public SizeF Size { get; }
    }

    public struct RotatedRect
    {
        public static readonly RotatedRect Empty = new RotatedRect();
        public RotatedRect(PointF center, SizeF size, float angle) { Center = center; Size = size; Angle = angle; }
        public PointF Center { get; set; }
        public SizeF Size { get; set; }
        public float Angle { get; set; }
    }

    public struct Ellipse
    {
        public RotatedRect RotatedRect { get; set; }
    }

    public struct MCvPoint2D64f
    {
        public MCvPoint2D64f(double x, double y) { X = x; Y = y; }
        public double X, Y;
    }

    public struct MCvMoments
    {
        public double M00, M10, M01;
        public MCvPoint2D64f GravityCenter => new MCvPoint2D64f(M10 / M00, M01 / M00);
    }
}

namespace Emgu.CV.Cvb
{
    /// <summary>A labelled blob: its box, centroid, area and outline.</summary>
    public class CvBlob
    {
        private readonly Point[] _contour;
        public CvBlob(Rectangle boundingBox, PointF centroid, int area, Point[] contour) { BoundingBox = boundingBox; Centroid = centroid; Area = area; _contour = contour; }
        public Rectangle BoundingBox { get; }
        public PointF Centroid { get; }
        public int Area { get; }
        /// <summary>
        /// Always IntPtr.Zero here. In Emgu.CV a CvBlob points to a native blob.
        /// </summary>
        public IntPtr Ptr => IntPtr.Zero;
        public Point[] GetContour() => _contour;
    }
}
