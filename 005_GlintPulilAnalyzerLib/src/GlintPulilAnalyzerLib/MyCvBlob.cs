using System;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Util;
using Emgu.CV.Cvb;
using Emgu.CV.Structure;

namespace GlintPulilAnalyzerLib
{
    /// <summary>
    /// Rappresenta un'adattamento di CvBob compatibile con la nuova libreria
    /// La rinominazione delle proprietà ha portato a rinominare la classe
    /// in MyCvBlob
    /// </summary>
    public class MyCvBlob
    {
        /// <summary>
        /// Ptr keeps the numeric address of the contour vector, so it is only meaningful while that
        /// vector is alive.
        /// </summary>
        public MyCvBlob(Rectangle BoundingBox, PointF Centroid, Int32 Area, VectorOfPointF Contour)
        {
            this.BoundingBox = BoundingBox;
            this.Centroid = Centroid;
            this.Area = Area;
            this.Contour = Contour;
            this.Ptr = this.Contour.Ptr.ToInt64();
        }

        public MyCvBlob(CvBlob Blob)
        {
            this.BoundingBox = Blob.BoundingBox;
            this.Centroid = Blob.Centroid;
            this.Area = Blob.Area;
            // CvBlob gives integer contour points, which are copied into a new float vector; Ptr
            // still holds the address of the original blob.
            PointF[] pointFArr = Array.ConvertAll(Blob.GetContour(), p => new PointF(p.X, p.Y));
            this.Contour = new VectorOfPointF(pointFArr);
            this.Ptr = Blob.Ptr.ToInt64();
        }

        public MyCvBlob(VectorOfPointF Contour)
        {
            this.BoundingBox = CvInvoke.BoundingRectangle(Contour);
            // The centroid is the area-weighted centre from the moments, not the mean of the
            // vertices.
            MCvPoint2D64f gravityCenter = CvInvoke.Moments(Contour).GravityCenter;
            this.Centroid = new PointF((float)gravityCenter.X, (float)gravityCenter.Y);
            this.Area = (Int32)CvInvoke.ContourArea(Contour);
            this.Contour = Contour;
            this.Ptr = this.Contour.Ptr.ToInt64();
        }

        /// <summary>
        /// Used when the centre is already known, for example from a circle fit, so the given point
        /// replaces the moment centroid.
        /// </summary>
        public MyCvBlob(VectorOfPointF Contour, PointF ApplyCenter)
        {
            this.BoundingBox = CvInvoke.BoundingRectangle(Contour);
            this.Centroid = ApplyCenter;
            this.Area = (int)CvInvoke.ContourArea(Contour);
            this.Contour = Contour;
            this.Ptr = this.Contour.Ptr.ToInt64();
        }

        /// <summary>
        /// Rettangolo che rappresenta il contenuto minimo del contorno
        /// </summary>
        public Rectangle BoundingBox { get; set; }

        /// <summary>
        /// Centro di gravità del contorno
        /// </summary>
        public PointF Centroid { get; set; }

        /// <summary>
        /// Area espressa in numero di pixels contenuti
        /// </summary>
        public int Area { get; set; }

        /// <summary>
        /// Contorno
        /// </summary>
        public VectorOfPointF Contour { get; set; }

        /// <summary>
        /// Riempimeneto di ciò che conyiene il contorno
        /// </summary>
        public double Riempimento { get { return _riempimento; } }
        public int MeanIntensity { get { return (int)_meanIntensity; } }

        public double MinIntensity { get { return _min; } }

        public double MaxIntensity { get { return _max; } }

        public double Similarity 
        { 
            // The getter and the setter both keep the fractional part.
            get { return _similarity; }
            set { _similarity = value; }
        }

        public Point MinLocation { get { return _minLocation; } }
        public Point MaxLocation { get { return _maxLocation; } }
        
        public long Ptr { get; set; }


        #region Instance Variables
        private double _riempimento = 0;

        private double _meanIntensity = 0;
        private double _min = 0;
        private double _max = 0;
        private double _similarity = 0;

        private Point _minLocation = Point.Empty;
        private Point _maxLocation = Point.Empty;
        #endregion Instance Variables

        /// <summary>
        /// Imposta i campi riferiti ai livelli di intesità
        /// e contenuto del contorno in base all'immagine passata
        /// </summary>
        /// <param name="Image">immagine di riferimento</param>
        public void SetContentAndIntensity(Mat Image)
        {
            this._riempimento = 0;
            double count = 0;
            double sum = 0;
            // The bounds check uses a rectangle recomputed from Contour, but the sub-image is cut
            // with the stored BoundingBox. These match only when BoundingBox was taken from the
            // same contour.
            Rectangle boundingRect = CvInvoke.BoundingRectangle(Contour);
            if (boundingRect.Top >= 0 && boundingRect.Bottom <= Image.Height && boundingRect.Left >= 0 && boundingRect.Right <= Image.Width)
            {
                // The Mat is a view of the region, not a copy; mean, minimum and maximum are taken
                // over the whole rectangle, not only inside the contour.
                Mat subArea = new Mat(Image, BoundingBox);
                _meanIntensity = CvInvoke.Mean(subArea).V0;
                CvInvoke.MinMaxLoc(subArea, ref _min, ref _max, ref this._minLocation, ref this._maxLocation);
            }
            // count and sum are never increased, so the fill value always ends up 0.
            this._riempimento = count > 0 ? sum / count : 0;
        }
    } 
}
