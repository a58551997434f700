// Stand-in for Emgu.CV (Emgu.CV.CvEnum, Emgu.CV.Structure, Emgu.CV.Cvb): enums with OpenCV's values and the small structures the callers use.
using System;
using System.Drawing;

namespace Emgu.CV.CvEnum
{
    public enum DepthType { Cv8U = 0, Cv8S = 1, Cv16U = 2, Cv16S = 3, Cv32S = 4, Cv32F = 5, Cv64F = 6 }
    public enum FlipType { Vertical = 0, Horizontal = 1 }
    public enum Inter { Nearest = 0, Linear = 1, Cubic = 2 }
    public enum ThresholdType { Binary = 0, BinaryInv = 1, Trunc = 2, ToZero = 3, ToZeroInv = 4 }
    public enum RetrType { External = 0, List = 1, Ccomp = 2, Tree = 3 }
    public enum ChainApproxMethod { ChainCode = 0, ChainApproxNone = 1, ChainApproxSimple = 2 }
    public enum ContoursMatchType { I1 = 1, I2 = 2, I3 = 3 }
    public enum BorderType { Reflect101 = 4 }
    public enum DecompMethod { LU = 0, Svd = 1, Eig = 2 }
    public enum HomographyMethod { Default = 0, LMEDS = 4, Ransac = 8 }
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

    public struct MCvScalar
    {
        public double V0, V1, V2, V3;
        public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0) { V0 = v0; V1 = v1; V2 = v2; V3 = v3; }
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
        public Ellipse(RotatedRect box) { RotatedRect = box; }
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
        public IntPtr Ptr => IntPtr.Zero;
        public Point[] GetContour() => _contour;
    }
}
