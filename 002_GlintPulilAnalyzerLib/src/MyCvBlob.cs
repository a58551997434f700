/*
 * Describes one detected image region by its bounding box, centroid, area and float contour. It
 * can be built from explicit values, from a cvb CvBlob or from a contour alone.
 * SetContentAndIntensity reads intensity statistics from an image inside the bounding box into
 * private fields behind read-only properties, so those values stay 0 until it is called. Ptr keeps
 * a native handle as a number: the contour vector's in most constructors and the CvBlob's in the
 * CvBlob constructor.
 */
using Emgu.CV;
using Emgu.CV.Cvb;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using System;
using System.Drawing;

namespace GlintPulilAnalyzerLib
{
    public class MyCvBlob
    {
        private Point _minLocation = Point.Empty;
        private Point _maxLocation = Point.Empty;

        private double _riempimento = 0;
        private double _meanIntensity = 0;
        private double _min = 0;
        private double _max = 0;
        private double _similarity = 0;

        public Rectangle BoundingBox
        {
            get;
            set;
        }

        public PointF Centroid
        {
            get;
            set;
        }

        public int Area
        {
            get;
            set;
        }
        public VectorOfPointF Contour
        {
            get;
            set;
        }

        public double Riempimento
        {
            get
            {
                return _riempimento;
            }
        }

        public int MeanIntensity
        {
            get
            {
                return (int)this._meanIntensity;
            }
        }

        public double MinIntensity
        {
            get
            {
                return _min;
            }
        }

        public double MaxIntensity
        {
            get
            {
                return _max;
            }
        }


        public double Similarity
        {
            get
            {
                return _similarity;
            }

            set
            {
                _similarity = value;
            }
        }

        public Point MinLocation
        {
            get
            {
                return _minLocation;
            }
        }

        public Point MaxLocation
        {
            get
            {
                return _maxLocation;
            }
        }

        public long Ptr
        {
            get;
            set;
        }

        public MyCvBlob(Rectangle BoundingBox, PointF Centroid, int Area, VectorOfPointF Contour)
        {
            this.BoundingBox = BoundingBox;
            this.Centroid = Centroid;
            this.Area = Area;
            this.Contour = Contour;

            // Contour must not be null here, since its Ptr is read immediately.
            this.Ptr = this.Contour.Ptr.ToInt64();
        }

        public MyCvBlob(CvBlob Blob)
        {
            this.BoundingBox = Blob.BoundingBox;
            this.Centroid = Blob.Centroid;
            this.Area = Blob.Area;

            Point[] contour = Blob.GetContour();

            // CvBlob contours use integer points, so they are copied into float points and every
            // constructor stores a VectorOfPointF.
            PointF[] floatContour = Array.ConvertAll(contour, p => new PointF(p.X, p.Y));

            this.Contour = new VectorOfPointF(floatContour);
            // Here Ptr is the blob's handle, not the handle of the new contour vector.
            this.Ptr = Blob.Ptr.ToInt64();
        }

        public MyCvBlob(VectorOfPointF Contour)
        {
            BoundingBox = CvInvoke.BoundingRectangle(Contour);
            MCvMoments moments = CvInvoke.Moments(Contour);
            // The centroid is the moment centre (m10/m00, m01/m00) of the contour, narrowed to
            // float.
            Centroid = new PointF((float)moments.GravityCenter.X, (float)moments.GravityCenter.Y);
            // ContourArea is truncated to int, so a contour with less than one pixel of area gives
            // 0.
            Area = (int)CvInvoke.ContourArea(Contour);
            this.Contour = Contour;
            this.Ptr = this.Contour.Ptr.ToInt64();
        }

        public MyCvBlob(VectorOfPointF Contour, PointF ApplyCenter)
        {
            BoundingBox = CvInvoke.BoundingRectangle(Contour);
            // The centroid is taken as given rather than computed from the contour.
            Centroid = ApplyCenter;
            Area = (int)CvInvoke.ContourArea(Contour);
            this.Contour = Contour;
            this.Ptr = this.Contour.Ptr.ToInt64();
        }

        public void SetContentAndIntensity(Mat Image)
        {
            this._riempimento = 0;

            double arearegione = 0;

            double arearegioneriempito = 0;

            Rectangle bbox = CvInvoke.BoundingRectangle(Contour);

            // The check uses the contour's rectangle, but the region cut below is the stored
            // BoundingBox. The two match for the contour-only constructors but can differ for the
            // others. If the contour lies outside the image, the mean, minimum and maximum keep
            // their earlier values.
            if((bbox.Top >= 0 && bbox.Bottom <= Image.Height) && (bbox.Left >= 0 && bbox.Right <= Image.Width))
            {
                Mat roi = new Mat(Image, BoundingBox);

                // V0 is the mean of the first channel only. MeanIntensity later truncates it to
                // int.
                _meanIntensity = CvInvoke.Mean(roi).V0;

                // The min and max locations are relative to the bounding-box region, not to the
                // full image.
                CvInvoke.MinMaxLoc(roi, ref _min, ref _max, ref _minLocation, ref _maxLocation);
            }
            this._riempimento = arearegione > 0 ? arearegioneriempito / arearegione : 0;
        }
    }
}
