using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Cvb;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Emgu.Util;

namespace GlintPulilAnalyzerLib
{
    /// <summary>
    /// Static helpers shared by the pupil and glint analysis: unit conversion, sharpening, shape
    /// sampling, distances, rectangle resizing and camera timestamp conversion.
    /// </summary>
    public static class Utils
    {
        #region Converting degree - radians - inches - cm
        public static double ToRadians(double degree) => degree * Math.PI / 180;
        public static double ToDegrees(double radians) => radians * 180 / Math.PI;

        /// <summary>
        /// The two factors are near but not exact inverses, so a round trip cm to inches to cm
        /// drifts by roughly one part in a million.
        /// </summary>
        public static double ToInches(double cm) => cm * 0.393701;
        public static double ToCm(double inch) => inch * 2.54000137160000;
        #endregion

        #region Camera Calibration
        ///<summary>
        ///Circle Shape
        ///</summary>
        public static VectorOfPointF CircleShape { get; set; }

        ///<summary>
        ///Ellipse Shape
        ///</summary>
        public static VectorOfPointF EllipseShape { get; set; }


        /// <summary>
        /// Increase definition of image
        /// </summary>
        /// <param name="image"></param>
        /// <param name="w">Width of "Gaussian" mask</param>
        /// <param name="h">Heigth of "Gaussian" mask</param>
        /// <param name="sigma1">Variance for "Gaussian" mask</param>
        /// <returns></returns>

        public static Image<Gray, byte> Sharpen(Image<Gray, byte> image, int w, int h, double sigma1, double sigma2, int k)
        {
            // Gaussian kernels need odd sizes, so an even size is lowered by one, e.g. 6 becomes
            // 5. A size of 0 becomes -1, so callers should pass at least 1.
            w = w % 2 == 0 ? w - 1 : w;
            h = h % 2 == 0 ? h - 1 : h;
            Image<Gray, byte> GaussianBlur = image.SmoothGaussian(w, h, sigma1, sigma2);
            // Unsharp masking: the original minus its blur keeps only the edges. Byte arithmetic
            // saturates, so negative differences clip to 0 and only the bright side of an edge is
            // boosted.
            Image<Gray, byte> Substracted = image - GaussianBlur;
            // Edge gain. k = 0 returns the image unchanged, and large k saturates edges at 255.
            Substracted = Substracted * k;
            image = image + Substracted;
            return image;
        }

        /// <summary>
        /// Mat version of the unsharp mask, written into dst. The source image is expected to be
        /// single-channel 8-bit, to match the helper Mats.
        /// </summary>
        public static void Sharpen(Mat image, Mat dst, int w, int h, double sigma1, double sigma2, int k)
        {
            w = w % 2 == 0 ? w - 1 : w;
            h = h % 2 == 0 ? h - 1 : h;
            Mat GaussianBlur = new Mat(image.Size, DepthType.Cv8U, 1);
            Mat SubtractedOriginal = new Mat(image.Size, DepthType.Cv8U, 1);
            Mat One = new Mat(image.Size, DepthType.Cv8U, 1);

            // A matrix of ones lets Multiply apply the scale k, turning an element-wise product
            // into a plain gain.
            One.SetTo(new MCvScalar(1));

            CvInvoke.GaussianBlur(image, GaussianBlur, new Size(w, h), sigma1, sigma2, BorderType.Reflect101);
            // The 8-bit subtraction saturates at 0, as in the Image overload.
            CvInvoke.Subtract(image, GaussianBlur, SubtractedOriginal);
            CvInvoke.Multiply(SubtractedOriginal, One, SubtractedOriginal, k);
            CvInvoke.Add(image, SubtractedOriginal, dst);
            GaussianBlur.Dispose();
            SubtractedOriginal.Dispose();
            One.Dispose();
        }

        /// <summary>
        /// Get an array of n evenly distribuited points drawn from an ellipse
        /// </summary>
        /// <param name="e">Ellipse from wich take points</param>
        /// <param name="N">Number of desidered points</param>
        /// <returns></returns>
        public static Point[] GetPointsInEllipse(Ellipse e, int N, bool ReverseY = false)
        {
            var AllPoints = new List<PointF>();
            // Here ReverseY negates the rotation, as in the PointF overload.
            var SignY = ReverseY ? -1 : 1;
            // RotatedRect sizes are full axes, so they are halved to get semi-axes.
            var RA = e.RotatedRect.Size.Width / 2d;
            var RB = e.RotatedRect.Size.Height / 2d;
            var Center = e.RotatedRect.Center;
            // Each sampled point of the axis-aligned ellipse is rotated by this angle about the
            // centre, so the points lie on the rotated outline.
            var Angle = ToRadians(e.RotatedRect.Angle * SignY);
            // Requests below 15 are raised to 15, e.g. N = 4 yields up to 15 points.
            double n = N < 15 ? 15 : N; 
            for (int i = 0; i < n; i++)
            {
                // n is a double, so 360 * i / n is a fractional step, e.g. n = 15 gives steps of
                // 24 degrees.
                var gamma = ToRadians(360 * i / n);
                PointF p = new PointF
                {
                    X = (float)(Center.X + Math.Cos(gamma) * RA * Math.Cos(Angle) - Math.Sin(gamma) * RB * Math.Sin(Angle)),
                    Y = (float)(Center.Y + Math.Cos(gamma) * RA * Math.Sin(Angle) + Math.Sin(gamma) * RB * Math.Cos(Angle))
                };
                var rp = Point.Round(p);
                // The list holds PointF, so the check compares against the rounded point, and
                // neighbouring samples that fall on the same pixel are kept once.
                if (!AllPoints.Contains(rp)) {
                    AllPoints.Add(rp);
                }
            }
            return Array.ConvertAll(AllPoints.ToArray(),p => Point.Round(p));
        }

        /// <summary>
        /// Same sampling as GetPointsInEllipse but unrounded.
        /// </summary>
        public static PointF[] GetPointsFInEllipse(Ellipse e, int N, bool ReverseY = false)
        {
            var AllPoints = new List<PointF>();
            var SignY = ReverseY ? -1 : 1;
            var RA = e.RotatedRect.Size.Width / 2d;
            var RB = e.RotatedRect.Size.Height / 2d;
            var Center = e.RotatedRect.Center;
            var Angle = ToRadians(e.RotatedRect.Angle * SignY);
            double n = N < 15 ? 15 : N;
            for (int i = 0; i < n; i++)
            {
                var gamma = ToRadians(360 * i / n);
                var p = new PointF
                {
                    X = (float)(Center.X + Math.Cos(gamma) * RA * Math.Cos(Angle) - Math.Sin(gamma) * RB * Math.Sin(Angle)),
                    Y = (float)(Center.Y + Math.Cos(gamma) * RA * Math.Sin(Angle) + Math.Sin(gamma) * RB * Math.Cos(Angle))
                };
                // Only exactly equal float points are dropped, so duplicates are rare here.
                if (!AllPoints.Contains(p))
                {
                    AllPoints.Add(p);
                }
            }
            return AllPoints.ToArray();
        }

        /// <summary>
        /// Get an array of n evenly distribuited points drawn from a circle
        /// </summary>
        /// <param name="e">Circle from wich take points</param>
        /// <param name="N">Number of desidered points</param>
        /// <returns></returns>
        public static Point[] GetPointsInCircle(CircleF c, int N)
        {
            var AllPoints = new Point[N];
            var RA = c.Radius;
            var Center = c.Center;
            double n = N;
            for (int i = 0; i < n; i++)
            {
                // Sampling starts at PI, the leftmost point of the circle, and goes round in steps
                // of 2 * PI / N.
                var gamma = 2 * Math.PI * (i/n);
                PointF p = new PointF
                {
                    X = (float)(Center.X + Math.Cos(Math.PI + gamma) * RA),
                    Y = (float)(Center.Y + Math.Sin(Math.PI + gamma) * RA)
                };
                var rp = Point.Round(p);
                AllPoints[i] = rp;
            }
            return AllPoints;
        }

        /// <summary>
        /// Get a vector of n evenly distribuited points drawn from a circle
        /// </summary>
        /// <param name="e">Circle from wich take points</param>
        /// <param name="N">Number of desidered points</param>
        /// <returns></returns>
        public static PointF[] GetPointsFInCircle(CircleF c, int N)
        {
            var AllPoints = new PointF[N];
            var RA = c.Radius;
            var Center = c.Center;
            double n = N;
            for (int i = 0; i < n; i++)
            {
                var gamma = 2 * Math.PI * (i / n);
                var p = new PointF
                {
                    X = (float)(Center.X + Math.Cos(Math.PI + gamma) * RA),
                    Y = (float)(Center.Y + Math.Sin(Math.PI + gamma) * RA)
                };
                AllPoints[i] = p;

            }
            return AllPoints;
        }

        /// <summary>
        /// Returns one weighted distance per blob, in the same order as blobArray.
        /// </summary>
        public static double[] WeightedDistance(CvBlob blob1, List<CvBlob> blobArray)
        {
            var Distances = new List<double>();
            foreach (var b in blobArray)
            {
                Distances.Add(Utils.WeightedDistance(blob1, b));
            }
            return Distances.ToArray();
        }

        public static double WeightedDistance(CvBlob b1, CvBlob b2)
        {
            // Area differences are weighted most, then vertical offset, then horizontal. Area is
            // in pixels squared while the offsets are in pixels, so area usually dominates. For
            // example, areas 10 and 14 with equal centroids give sqrt(0.5 * 16), about 2.83.
            return Math.Sqrt(0.5 * (Math.Pow(b1.Area - b2.Area,2)) + 0.4 * Math.Pow(b1.Centroid.Y - b2.Centroid.Y,2) + 0.1 * Math.Pow(b1.Centroid.X - b2.Centroid.X, 2));
        }

        /// <summary>
        /// Calculate the distance between two points
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static double Distance(Point p1, Point p2)
        {
            // Point.Empty is (0,0) and is treated as "not found", so a genuine point at the origin
            // also yields distance 0.
            if (p1.IsEmpty || p2.IsEmpty)
            {
                return 0;
            }
            return Math.Sqrt(Math.Pow(p1.Y - p2.Y, 2) + Math.Pow(p1.X - p2.X, 2));
        }

        /// <summary>
        /// Calculate the distance between two points
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static double Distance(PointF p1, PointF p2)
        {
            if (p1.IsEmpty || p2.IsEmpty)
            {
                return 0;
            }
            return Math.Sqrt(Math.Pow(p1.Y - p2.Y, 2) + Math.Pow(p1.X - p2.X, 2));
        }

        /// <summary>
        /// Return the minimum distance between a point and a rectangle
        /// </summary>
        /// <param name="p"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public static double Distance(Point p, Rectangle r) 
        {
            // An empty point or an all-zero rectangle returns 0 instead of a distance.
            if (p.IsEmpty || r.IsEmpty)
            {
                return 0;
            }
            // Offsets outside the rectangle on each axis; they are 0 for a point inside.
            var dx = Math.Max(Math.Max(r.Left - p.X, 0), p.X - r.Right);
            var dy = Math.Max(Math.Max(r.Top - p.Y, 0), p.Y - r.Bottom);
            return Math.Sqrt((double)dx * dx + (double)dy * dy);
        }

        /// <summary>
        /// Return the minimum distance between a point and a rectangle
        /// </summary>
        /// <param name="p"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public static double Distance(PointF p, RectangleF r)
        {
            if (p.IsEmpty || r.IsEmpty)
            {
                return 0;
            }
            var dx = Math.Max(Math.Max(r.Left - p.X, 0), p.X - r.Right);
            var dy = Math.Max(Math.Max(r.Top - p.Y, 0), p.Y - r.Bottom);
            return Math.Sqrt((double)dx * dx + (double)dy * dy);
        }

        /// <summary>
        /// Return the minimum distance between a point and a rectangle
        /// </summary>
        /// <param name="p"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public static double Distance(PointF p, Rectangle r)
        {
            if (p.IsEmpty || r.IsEmpty)
            {
                return 0;
            }
            var dx = Math.Max(Math.Max(r.Left - p.X, 0), p.X - r.Right);
            var dy = Math.Max(Math.Max(r.Top - p.Y, 0), p.Y - r.Bottom);
            return Math.Sqrt((double)dx * dx + (double)dy * dy);
        }

        /// <summary>
        /// Return the weighted mean point between p1 (W1 times) and p2 (W2 times).
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static PointF GetMeanPoint(PointF p1, PointF p2, double W1 = 1, double W2 = 1)
        {
            // With W1 + W2 = 0 this divides by zero and gives non-finite coordinates.
            return new PointF((float)(((p1.X * W1) + (p2.X * W2)) / (W1 + W2)), (float)(((p1.Y * W1) + (p2.Y * W2)) / (W1 + W2)));
        }

        /// <summary>
        /// Return the weighted mean point between p1 (W1 times) and p2 (W2 times).
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static Point GetMeanPoint(Point p1, Point p2, int W1 = 1, int W2 = 1)
        {
            // Integer division truncates toward zero, e.g. the mean of x = 1 and x = 2 is 1. W1 +
            // W2 = 0 throws.
            return new Point(((p1.X * W1) + (p2.X * W2)) / (W1 + W2), ((p1.Y * W1) + (p2.Y * W2)) / (W1 + W2));
        }

        /// <summary>
        /// Return the center among a collection of points
        /// </summary>
        /// <param name="AllPoints"></param>
        /// <returns></returns>
        public static Point GetCenterOfGravity(IEnumerable<Point> AllPoints)
        {
            int Xsum = 0, Ysum = 0;
            int n = 0;
            foreach (var p in AllPoints)
            {
                if (!p.IsEmpty)
                {
                    // The int sums can overflow for very many large coordinates. The final
                    // division truncates.
                    Xsum += p.X;
                    Ysum += p.Y;
                    n++;
                }
            }
            if (n <= 0)
            {
                return Point.Empty;
            }
            return new Point(Xsum/n, Ysum/n);
        }

        /// <summary>
        /// Return the center among a collection of points
        /// </summary>
        /// <param name="AllPoints"></param>
        /// <returns></returns>
        public static PointF GetCenterOfGravity(IEnumerable<PointF> AllPoints)
        {
            float Xsum = 0, Ysum = 0;
            float n = 0;
            foreach (var p in AllPoints)
            {
                if (!p.IsEmpty)
                {
                    Xsum += p.X;
                    Ysum += p.Y;
                    n++;
                }
            }
            if (n <= 0)
            {
                return PointF.Empty;
            }
            return new PointF(Xsum / n, Ysum / n);
        }

        /// <summary>
        /// Return the angle of the line connecting p1 and p2.
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns>An angle in Radiants. If returned value is 0, the two point are aligned on the zero axis. If returned value is PI / -PI the two points are aligned on the postive real axe</returns>
        public static double GetAngleRadiant(PointF p1, PointF p2, bool isFrom0ToPI = false)
        {
            return isFrom0ToPI ? Math.Atan2(Math.Abs(p2.Y - p1.Y), Math.Abs(p2.X - p1.X)) : Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
        }

        /// <summary>
        /// Return the angle of the line connecting p1 and p2.
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns>An angle in Radiants. If returned value is 0, the two point are aligned on the zero axis. If returned value is PI / -PI the two points are aligned on the postive real axe</returns>
        public static double GetAngleRadiant(Point p1, Point p2, bool isFrom0ToPI = false)
        {
            return isFrom0ToPI ? Math.Atan2(Math.Abs(p2.Y - p1.Y), Math.Abs(p2.X - p1.X)) : Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
        }

        /// <summary>
        /// Return the distance between each point of the set. Distance can be multiplied by k. 
        /// The array will have n-1 elements where n si the number of point. If reference points is provided,
        /// the array will have n elements.
        /// </summary>
        /// <param name="AllPoints"></param>
        /// <param name="k"></param>
        /// <param name="Reference"></param>
        /// <returns></returns>
        public static double[] GetDistances(IEnumerable<PointF> AllPoints, double k = 1, PointF? Reference = default(PointF?))
        {
            // A Reference at (0,0) is treated as absent, which switches to consecutive distances.
            var canUseRef = (Reference != null && !Reference.Value.IsEmpty) ? true : false;
            var n = canUseRef ? AllPoints.Count() : AllPoints.Count() - 1;
            if (n <= 0)
            {
                return null;
            }
            var distances = new double[n];
            // AllPoints is enumerated up to three times, so a lazy sequence must give the same
            // items each time.
            var AllP = AllPoints.ToArray();
            for (int i = 0; i < n; i++) {
                if (canUseRef) { 
                    if (AllP[i].IsEmpty)
                    {
                        distances[i] = 0;
                    }
                    else
                    {
                        distances[i] = Distance(Reference.Value, AllP[i]) * k;
                    }
                }
                else if (AllP[i].IsEmpty || AllP[i+1].IsEmpty)
                {
                    distances[i] = 0;
                }
                else
                {
                    distances[i] = Distance(AllP[i], AllP[i+1]) * k;
                }
            }
            return distances;
        }

        /// <summary>
        /// Return the distance between each point of the set. Distance can be multiplied by k. 
        /// The array will have n-1 elements where n si the number of point. If reference points is provided,
        /// the array will have n elements.
        /// </summary>
        /// <param name="AllPoints"></param>
        /// <param name="k"></param>
        /// <param name="Reference"></param>
        /// <returns></returns>
        public static double[] GetDistances(IEnumerable<Point> AllPoints, double k = 1, Point? Reference = default(Point?))
        {
            var canUseRef = (Reference != null && !Reference.Value.IsEmpty) ? true : false;
            var n = canUseRef ? AllPoints.Count() : AllPoints.Count() - 1;
            if (n <= 0)
            {
                return null;
            }
            var distances = new double[n];
            var AllP = AllPoints.ToArray();
            for (int i = 0; i < n; i++)
            {
                if (canUseRef)
                {
                    if (AllP[i].IsEmpty)
                    {
                        distances[i] = 0;
                    }
                    else
                    {
                        distances[i] = Distance(Reference.Value, AllP[i]) * k;
                    }
                }
                else if (AllP[i].IsEmpty || AllP[i + 1].IsEmpty)
                {
                    distances[i] = 0;
                }
                else
                {
                    distances[i] = Distance(AllP[i], AllP[i + 1]) * k;
                }
            }
            return distances;
        }

        /// <summary>
        /// Convenience method to convert a PoinF to a SizeF
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static SizeF ToSizeF(this PointF point)
        {
            return new SizeF(point.X, point.Y);
        }

        /// <summary>
        /// Convenience method to convert a PoinF to a Size
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Size ToSize(this PointF point)
        {
            // The cast truncates toward zero instead of rounding.
            return new Size((int)point.X, (int)point.Y);
        }

        /// <summary>
        /// Convenience method to convert a Point to a PointF
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static PointF ToPointF(this Point point)
        {
            return new PointF(point.X, point.Y);
        }

        /// <summary>
        /// Convenience method to convert a MCvPoint2D64f to a PointF
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static PointF ToPointF(this MCvPoint2D64f point)
        {
            return new PointF((float)point.X, (float)point.Y);
        }

        public static RectangleF ToRectangleF(this Rectangle r) 
        {
            return new RectangleF(r.Location, new SizeF(r.Width, r.Height));
        }

        public static Rectangle ToRectangle(this RectangleF r) 
        {
            // The location is rounded but the size is truncated, so edges can shift by up to one
            // pixel.
            return new Rectangle(Point.Round(r.Location), new Size((int) r.Width, (int) r.Height));
        }

        public static double Area(this RectangleF r) { return r.Width * r.Height; }
        public static int Area(this Rectangle r) { return r.Width * r.Height; }

        public static Rectangle IncreaseDimension(this Rectangle r, double nTimes, bool keepSameCenter = true)
        {
            var tempRect = new Rectangle();
            Size tempSize = new Size((int)(r.Width * nTimes), (int)(r.Height * nTimes));
            // Shifting by half the growth keeps the centre. The shift by one bit floors odd
            // growth, e.g. width 10 times 1.5 is 15, so the rectangle moves left by 2.
            Point tempPoint = keepSameCenter ? new Point(r.X - ((tempSize.Width - r.Width) >> 1), r.Y - ((tempSize.Height - r.Height) >> 1)) : r.Location;
            tempRect.Location = tempPoint;
            tempRect.Size = tempSize;
            return tempRect;
        }

        public static RectangleF IncreaseDimension(this RectangleF r, double nTimes, bool keepSameCenter = true)
        {
            var tempRect = new RectangleF();
            SizeF tempSize = new SizeF((float)(r.Width * nTimes), (float)(r.Height * nTimes));
            PointF tempPoint = keepSameCenter ? new PointF(r.X - ((tempSize.Width - r.Width) / 2), r.Y - ((tempSize.Height - r.Height) / 2)) : r.Location;
            tempRect.Location = tempPoint;
            tempRect.Size = tempSize;
            return tempRect;
        }

        /// <summary>
        /// The timestamp is treated as microseconds, e.g. 2500000 becomes 2.5 s.
        /// </summary>
        public static double Do3ThinkCameraTimestampToSeconds(ulong Timestamp)
        {
            //Timestamp è espresso in microsecondi
            //1 second = 1000 milliseconds = 1000000 microseconds
            return Timestamp / 1000000d;
        }

        public static double Do3ThinkCameraTimestampToSeconds(double Timestamp)
        {
            //Timestamp è espresso in microsecondi
            //1 second = 1000 milliseconds = 1000000 microseconds
            return Timestamp / 1000000d;
        }

        public static double PGRCameraTimestampToSeconds(double Timestamp)
        {
            // The divisor comes from CalibrationSettings, so this result depends on that setting
            // being configured first.
            return Timestamp / CalibrationSettings.TimestampDen;
        }
        #endregion
    }
}
