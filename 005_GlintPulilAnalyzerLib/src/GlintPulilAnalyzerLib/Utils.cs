using Emgu.CV;
using Emgu.CV.Cvb;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Point = System.Drawing.Point;

namespace GlintPulilAnalyzerLib {
    /// <summary>
    /// Libreria di utility per l'analisi della pupilla.
    /// </summary>
    public static class Utils {
        #region SHAPES
        /// <summary>
        /// Array di punti di un modello di circonferenza.
        /// </summary>
        public static VectorOfPointF CircleShape { get; set; }
        /// <summary>
        /// Array di punti di un modello di ellisse.
        /// </summary>
        public static VectorOfPointF EllipseShape { get; set; }

        #endregion

        #region BASEMETHODS
        /// <summary>
        /// Funzione statica che permette di trasformare un grado in radianti.
        /// </summary>
        /// <param name="degree">il grado da trasformare.</param>
        /// <returns>Il valore in radianti.</returns>
        public static double ToRadians(double degree) { return degree * Math.PI / 180; }
        /// <summary>
        /// Funzione che trasforma radainti in gradi.
        /// </summary>
        /// <param name="radians">rad da trasformare.</param>
        /// <returns>gradi</returns>
        public static double ToDegrees(double radians) { return radians * 180 / Math.PI; }
        /// <summary>
        /// Funzione statica che trasforma cm in pollici.
        /// </summary>
        /// <param name="cm">valore di cm.</param>
        /// <returns>Il valore in pollici.</returns>
        public static double ToInches(double cm) { return cm * 0.393701; }
        /// <summary>
        /// Funzione statica che trasforma pollici in centimetri.
        /// </summary>
        /// <param name="inch">Il valore in pollici.</param>
        /// <returns>Il valore in centimetri.</returns>
        public static double ToCm(double inch) { return inch * 2.5400013716; }
        #endregion

        #region IMAGE_MANIPULATION
     
        /// <summary>
        /// Rende lanitida una immagine attaverso la tecnica del FILTRO NITTIDO.
        /// </summary>
        /// <param name="image">L'immagine da manipolare.</param>
        /// <param name="h">La lergnhezza del kernel.</param>
        /// <param name="w">la larghezza del kernel.</param>
        /// <param name="sigma1">Il valore di sigma del kernel gaussiano.</param>
        /// <param name="sigma2">Il valore di sigma del kernel gaussiano per l'asse delle ordinate.</param>
        /// <param name="k">La costante di elvvamento: troppo elevato e rumoroso.</param>
        /// <returns>L'immagine resa nitida.</returns>
        public static Image<Gray,byte> Sharpen(Image<Gray,byte> image, int w, int h, double sigma1, double sigma2, int k) {
            // An even kernel size is lowered by one because Gaussian kernels must be odd; for
            // example 4 becomes 3.
            w = (w % 2 == 0 ? w - 1 : w);
            h = (h % 2 == 0 ? h - 1 : h);
            var gaussImg = image.SmoothGaussian(w, h, sigma1, sigma2);
            // Byte image arithmetic saturates, so negative detail (pixels darker than the blur) is
            // clamped to zero and only brightening is added back.
            var Delta = image - gaussImg;
            return image + (Delta * k);
        }

        /// <summary>
        /// Rende lanitida una immagine attaverso la tecnica del FILTRO NITTIDO.
        /// </summary>
        /// <param name="image">L'immagine da manipolare.</param>
        /// <param name="w">La lergnhezza del kernel.</param>
        /// <param name="h">la larghezza del kernel.</param>
        /// <param name="sigma1">Il valore di sigma del kernel gaussiano.</param>
        /// <param name="sigma2">Il valore di sigma del kernel gaussiano per l'asse delle ordinate.</param>
        /// <param name="k">La costante di elvvamento troppo elevato e rumoroso.</param>
        /// <returns>L'immagine resa nitida.</returns>
        public static void Sharpen(Mat image, Mat dst, int w, int h, double sigma1, double sigma2, int k) {
            w = (w % 2 == 0 ? w - 1 : w);
            h = (h % 2 == 0 ? h - 1 : h);
            Mat gImage = new Mat(image.Size, DepthType.Cv8U, 1);
            Mat delta = new Mat(image.Size, DepthType.Cv8U, 1);
            Mat identity = new Mat(image.Size, DepthType.Cv8U, 1);
            identity.SetTo(new MCvScalar(1));
            CvInvoke.GaussianBlur(image, gImage, new Size(w, h), sigma1, sigma2);
            CvInvoke.Subtract(image, gImage, delta);
            // Multiplying by an all-ones image with scale k amplifies the detail by k, with the
            // result saturated to the byte range.
            CvInvoke.Multiply(delta, identity, delta, k);
            CvInvoke.Add(image, delta, dst);
            gImage.Dispose();
            delta.Dispose();
            identity.Dispose();
        }
        #endregion

        #region SHAPES
        /// <summary>
        /// Funzione per ottenere un set di punti immersi in una ellissse con interi
        /// </summary>
        /// <param name="e">L'ellisse</param>
        /// <param name="N">La qualit'a dei punti</param>
        /// <param name="ReverseY"></param>
        /// <returns>il set di punti</returns>
        public static Point[] GetPointsInEllipse(Ellipse e, int N, bool ReverseY = false)
        {
            List<PointF> points = new List<PointF>();
            float C = ReverseY ? -1 : 1;
            // a and b are half the rectangle width and height, that is, the semi-axes.
            double a = e.RotatedRect.Size.Width / 2, b = e.RotatedRect.Size.Height / 2;
            PointF center = e.RotatedRect.Center;
            double angle = ToRadians(e.RotatedRect.Angle * C);
            // At least 15 samples are always produced, whatever smaller N is passed.
            double k = N < 15 ? 15 : N;
            for (int i = 0; i < k; i++)
            {
                // 360 * i is integer but k is double, so the step is fractional; for k = 20 the
                // samples are 18 degrees apart.
                double t = ToRadians(360 * i / k);
                // The rotation is applied to each point of the axis-aligned ellipse around the center.
                var currPoint = new PointF { X = (float)(center.X + Math.Cos(t) * a * Math.Cos(angle) - Math.Sin(t) * b * Math.Sin(angle)), Y = (float)(center.Y + Math.Cos(t) * a * Math.Sin(angle) + Math.Sin(t) * b * Math.Cos(angle)) };
                var p = Point.Round(currPoint);
                // Points are rounded before the duplicate check, so small ellipses give fewer than
                // k distinct pixels.
                if (!points.Contains(p))
                {
                    points.Add(p);
                }
            }
            return Array.ConvertAll(points.ToArray(), (PointF p) => { return Point.Round(p); });
        }

        /// <summary>
        /// Funzione per ottenere un set di punti immersi in una ellissse con coordinate decimali
        /// </summary>
        /// <param name="e">L'ellisse</param>
        /// <param name="N">La qualit'a dei punti</param>
        /// <param name="ReverseY"></param>
        /// <returns>il set di punti</returns>
        public static PointF[] GetPointsFInEllipse(Ellipse e, int N, bool ReverseY = false) { 
            List<PointF> points = new List<PointF>();
            // The sign convention here matches GetPointsInEllipse: the angle is negated only with
            // ReverseY.
            float C = ReverseY ? -1 : 1;
            double a = e.RotatedRect.Size.Width / 2, b = e.RotatedRect.Size.Height / 2;
            PointF center = e.RotatedRect.Center;
            double angle = ToRadians(e.RotatedRect.Angle * C);
            double k = N < 15 ? 15 : N;
            for (int i = 0; i < k; i++) {
                double t = ToRadians(360 * i / k);
                var currPoint = new PointF { X = (float)(center.X + Math.Cos(t) * a * Math.Cos(angle) - Math.Sin(t) * b * Math.Sin(angle)), Y = (float)(center.Y + Math.Cos(t) * a * Math.Sin(angle) + Math.Sin(t) * b * Math.Cos(angle)) };
                if (!points.Contains(currPoint)) {
                    points.Add(currPoint);
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// Funzione per ottenere un set di punti immersi in una circonferenza con interi
        /// </summary>
        /// <param name="c">La circonferenza</param>
        /// <param name="N">La qualit'a dei punti</param>
        /// <returns>il set di punti</returns>
        public static Point[] GetPointsInCircle(CircleF c, int N) {
            Point[] points = new Point[N];
            double radious = c.Radius;
            var center = c.Center;
            double k = N;
            for (int i = 0; i < k; i++) {
                double t = 2 * Math.PI * (i / k);
                // Sampling starts at angle π, the leftmost point, and proceeds in equal steps of
                // 2π/N; rounded points may repeat.
                var currPoint = new PointF { X = (float)(center.X + Math.Cos(Math.PI + t) * radious), Y = (float)(center.Y + Math.Sin(Math.PI + t) * radious) };
                var p = Point.Round(currPoint);
                points[i] = (p);
            }
            return points;
        }

        /// <summary>
        /// Funzione per ottenere un set di punti immersi in una circonferenza con cooridnate decimali.
        /// </summary>
        /// <param name="c">La circonferenxa.</param>
        /// <param name="N">La qualita' massima dei punti.</param>
        /// <returns>Il set di punti immersi in una circonferenza con cooridnate decimali.</returns>
        public static PointF[] GetPointsFInCircle(CircleF c, int N) { 
            PointF[] points = new PointF[N];
            double radious = c.Radius;
            var center = c.Center;
            double k = N;
            for (int i = 0; i < k; i++) {
                double t = 2 * Math.PI * (i / k);
                var currPoint = new PointF { X = (float)(center.X + Math.Cos(Math.PI + t) * radious), Y = (float)(center.Y + Math.Sin(Math.PI + t) * radious) };
                points[i] = currPoint;
            }
            return points;
        }
        #endregion

        #region BLOBS

        /// <summary>
        /// Funzione statica che caclcola la distanza in termini di area, baricentro e perimetro tra due blob.
        /// </summary>
        /// <param name="blob1"></param>
        /// <param name="blobArray"></param>
        /// <returns></returns>
        public static double[] WeightedDistance(CvBlob blob1, List<CvBlob> blobArray) {
            var distances = new List<double>();
            foreach (var blob2 in blobArray) {
                distances.Add(WeightedDistance(blob1, blob2));
            }
            return distances.ToArray();
        }

        public static double WeightedDistance(CvBlob b1, CvBlob b2) {
            // Area differences dominate: weights 0.5, 0.4 and 0.1 apply to area, centroid Y and
            // centroid X respectively.
            return Math.Sqrt((0.5 * Math.Pow(b1.Area - b2.Area, 2)) + (0.4 * Math.Pow(b1.Centroid.Y - b2.Centroid.Y, 2)) + (0.1 * Math.Pow(b1.Centroid.X - b2.Centroid.X, 2)));
        }
        #endregion

        #region GEOMETRY

        /// <summary>
        /// Funzione statica che calcola la distanza tra due punti.
        /// </summary>
        /// <param name="p1">Il primo punto.</param>
        /// <param name="p2">Il secondo punto.</param>
        /// <returns>La distanza.</returns>
        public static double Distance(Point p1, Point p2) {
            // A point at (0,0) is treated as missing and yields distance 0, not the true distance.
            return !(p1.IsEmpty || p2.IsEmpty) ? Math.Sqrt(Math.Pow(p1.Y - p2.Y, 2) + Math.Pow(p1.X - p2.X, 2)) : 0;
        }

        /// <summary>
        /// Funzione statica che calcola la distanza tra due punti a coordinate decimali.
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static double Distance(PointF p1, PointF p2) {
            return (!(p1.IsEmpty || p2.IsEmpty)) ? Math.Sqrt(Math.Pow(p1.Y - p2.Y, 2) + Math.Pow(p1.X - p2.X, 2)) : 0;
        }

        /// <summary>
        /// Returns the distance to the nearest edge; a point inside the rectangle gets 0.
        /// </summary>
        public static double Distance(Point p, Rectangle r) {
            if (p.IsEmpty || r.IsEmpty) return 0;
            double dx = Math.Max(Math.Max(r.Left - p.X, 0), p.X - r.Right), dy = Math.Max(Math.Max(r.Top - p.Y, 0), p.Y - r.Bottom);
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static double Distance(PointF p, RectangleF r) {
            if (p.IsEmpty || r.IsEmpty) return 0;
            double dx = Math.Max(Math.Max(r.Left - p.X, 0), p.X - r.Right), dy = Math.Max(Math.Max(r.Top - p.Y, 0), p.Y - r.Bottom);
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static double Distance(PointF p, Rectangle r) {
            if (p.IsEmpty || r.IsEmpty) return 0;
            double dx = Math.Max(Math.Max(r.Left - p.X, 0), p.X - r.Right), dy = Math.Max(Math.Max(r.Top - p.Y, 0), p.Y - r.Bottom);
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static PointF GetMeanPoint(PointF p1, PointF p2, double W1 = 1, double W2 = 1) {
            // W1 + W2 must not be zero; with default weights the result is the midpoint.
            return new PointF((float)((p1.X * W1 + p2.X * W2) / (W1 + W2)), (float)((p1.Y * W1 + p2.Y * W2) / (W1 + W2)));
        }

        public static Point GetMeanPoint(Point p1, Point p2, int W1 = 1, int W2 = 1) {
            // Integer division truncates toward zero; for example the mean of x = 1 and x = 2 is
            // 1.
            return new Point((p1.X * W1 + p2.X * W2) / (W1 + W2), (p1.Y * W1 + p2.Y * W2) / (W1 + W2));
        }

        /// <summary>
        /// Points at (0,0) are ignored as missing; the sums are int and can overflow with very many
        /// large coordinates.
        /// </summary>
        public static Point GetCenterOfGravity(IEnumerable<Point> AllPoints) {
            int PointsSumX = 0;
            int PointsSumY = 0;
            int count = 0;
            foreach (var p in AllPoints) {
                if (!p.IsEmpty) {
                    PointsSumX += p.X;
                    PointsSumY += p.Y;
                    count++;
                }
            }
            return count > 0 ? new Point(PointsSumX / count, PointsSumY / count) : Point.Empty;
        }

        public static PointF GetCenterOfGravity(IEnumerable<PointF> AllPoints) {
            float PointsSumX = 0;
            float PointsSumY = 0;
            float count = 0;
            foreach (var p in AllPoints) {
                if (!p.IsEmpty) {
                    PointsSumX += p.X;
                    PointsSumY += p.Y;
                    count++;
                }
            }
            return count > 0 ? new PointF((PointsSumX / count), (PointsSumY / count)) : PointF.Empty;
        }

        public static double GetAngleRadiant(PointF p1, PointF p2, bool isFrom0ToPI = false) {
            // With isFrom0ToPI the absolute differences keep the angle in [0, π/2], not in [0, π].
            return isFrom0ToPI ? Math.Atan2(Math.Abs(p2.Y - p1.Y), Math.Abs(p2.X - p1.X)) : Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
        }

        public static double GetAngleRadiant(Point p1, Point p2, bool isFrom0ToPI = false) {
            return isFrom0ToPI ? Math.Atan2(Math.Abs(p2.Y - p1.Y), Math.Abs(p2.X - p1.X)) : Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
        }
        #endregion

        #region DISTANCE

        public static double[] GetDistances(IEnumerable<PointF> AllPoints, double k = 1, PointF? Reference = null) {
            bool useReference = Reference.HasValue && !Reference.Value.IsEmpty;
            // Without a reference the result holds consecutive gaps, one fewer than the points; it
            // is null when there is nothing to measure.
            int m = (useReference ? AllPoints.Count() : AllPoints.Count() - 1);
            double[] dist;
            if (m <= 0) return null;
            dist = new double[m];
            PointF[] allpt = AllPoints.ToArray();
            for (int i = 0; i < m; i++) {
                if (useReference) {
                    // Empty points give distance 0 instead of being skipped, so indices stay
                    // aligned with the input.
                    if (allpt[i].IsEmpty) dist[i] = 0;
                    else dist[i] = Distance(Reference.Value, allpt[i]) * k;
                } else {
                    if (allpt[i].IsEmpty || allpt[i + 1].IsEmpty) dist[i] = 0;
                    else dist[i] = Distance(allpt[i], allpt[i + 1]) * k;
                }
            }
            return dist;
        }

        public static double[] GetDistances(IEnumerable<Point> AllPoints, double k = 1, Point? Reference = null) {
            bool useReference = Reference.HasValue && !Reference.Value.IsEmpty;
            int m = (useReference ? AllPoints.Count() : AllPoints.Count() - 1);
            double[] dist;
            if (m <= 0) return null;
            dist = new double[m];
            Point[] allpt = AllPoints.ToArray();
            for (int i = 0; i < m; i++) {
                if (useReference) {
                    if (allpt[i].IsEmpty) dist[i] = 0;
                    else dist[i] = Distance(Reference.Value, allpt[i]) * k;
                } else {
                    if (allpt[i].IsEmpty || allpt[i + 1].IsEmpty) dist[i] = 0;
                    else dist[i] = Distance(allpt[i], allpt[i + 1]) * k;
                }
            }
            return dist;
        }
        #endregion

        #region CONVERSION

        /// <summary>
        /// Converte un set di punti in una dimensione 2D.
        /// </summary>
        /// <param name="point">Il punto di cui calcolare la dimensione.</param>
        /// <returns>La dimensione convertita.</returns>
        public static SizeF ToSizeF(this PointF point) {
            return new SizeF(point.X, point.Y);
        }

        /// <summary>
        /// Converte un set di punti in una dimensione 2D.
        /// </summary>
        /// <param name="point">Il punto di cui calcolare la dimensione.</param>
        /// <returns>La dimensione convertita.</returns>
        public static Size ToSize(this PointF point) { return new Size((int)point.X, (int)point.Y); }

        public static PointF ToPointF(this Point point) {
            return new PointF(point.X, point.Y);
        }

        public static PointF ToPointF(this MCvPoint2D64f point) {
            return new PointF((float)point.X, (float)point.Y);
        }

        public static RectangleF ToRectangleF(this Rectangle r) {
            return new RectangleF(r.Location, new SizeF(r.Width, r.Height));
        }

        public static Rectangle ToRectangle(this RectangleF r) {
            // The location is rounded but width and height are truncated, so a 2.9-wide rectangle
            // becomes 2 wide.
            return new Rectangle(Point.Round(r.Location), new Size((int)r.Width, (int)r.Height));
        }
        #endregion

        #region AREA

        public static double Area(this RectangleF r) { return r.Width * r.Height; }

        public static int Area(this Rectangle r) { return r.Width * r.Height; }
        #endregion

        #region RECTANGLE
         /// <summary>
         /// Aumenta la dimensione di un rettangolo di nTimess volte.
         /// </summary>
         /// <param name="r">il rettangolo.</param>
         /// <param name="nTimes">quate volte vuoi aumentare le dimensiono, diminusce le dimensioni se il valore e' minore di 1.</param>
         /// <param name="keepSameCenter">@TRUE per mantenere la stessa coordinata del centro, @FALSE altrimenti.</param>
         /// <returns>Il rettangolo di dimensioni aumentate.</returns> 
        public static Rectangle IncreaseDimension(this Rectangle r, double nTimes, bool keepSameCenter = true) {
            var temp1 = new Rectangle();
            var finalSize = new Size(
                                (int)(r.Width * nTimes),
                                (int)(r.Height * nTimes)
                    );
            var finalPoint = keepSameCenter ?
                              new Point(
                                    r.X - ((finalSize.Width - r.Width) >> 1),
                                    r.Y - ((finalSize.Height - r.Height) >> 1)
                              ) : r.Location;
            temp1.Location = finalPoint;
            temp1.Size = finalSize;
            return temp1;
        }

        /// <summary>
        /// Aumenta la dimensione di un rettangolo a coordinate decimali di nTimess volte.
        /// </summary>
        /// <param name="r">il rettangolo.</param>
        /// <param name="nTimes">quante volte vuoi aumentare le dimensiono, diminusce le dimensioni se il valore &egrave minore di 1.</param>
        /// <param name="keepSameCenter">@TRUE per mantenere la stessa coordinata del centro, @FALSE altrimenti.</param>
        /// <returns>Il rettangolo di dimensioni aumentate.</returns>
        public static RectangleF IncreaseDimension(this RectangleF r, double nTimes, bool keepSameCenter = true) {
            var temp1 = new RectangleF();
            var finalSize = new SizeF(
                                (float)(r.Width * nTimes),
                                (float)(r.Height * nTimes)
                    );
            var finalPoint = keepSameCenter ?
                              new PointF(
                                    r.X - (finalSize.Width - r.Width) / 2,
                                    r.Y - (finalSize.Height - r.Height) / 2
                              ) : r.Location;
            temp1.Location = finalPoint;
            temp1.Size = finalSize;
            return temp1;
        }
        #endregion

        #region TIMESTAMP
     
        /// <summary>
        /// The timestamp is taken to be in microseconds; for example 2,500,000 gives 2.5 s.
        /// </summary>
        public static double Do3ThinkCameraTimestampToSeconds(UInt64 Timestamp) { return (Timestamp / 1e6); }

        public static double Do3ThinkCameraTimestampToSeconds(double Timestamp) { return Timestamp / 1000000; }

        /// <summary>
        /// Funzione statica per ottenere i secondi da un timestamp in millisecondi
        /// </summary>
        /// <param name="Timestamp">Il timestamp in millisecondi</param>
        /// <returns>I secondi</returns>
        public static double PGRCameraTimestampToSeconds(double Timestamp) { return (Timestamp / 1000); }
        #endregion
    }
}
