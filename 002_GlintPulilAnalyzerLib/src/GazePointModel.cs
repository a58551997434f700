/*
 * Maps a gaze vector to a screen point with one of three solvers, and each returns PointF.Empty
 * for an empty gaze vector. The first is a polynomial whose coefficient arrays a and b choose its
 * form by their length. The second multiplies by a 3x3 homography H in homogeneous coordinates,
 * and the third runs an OpenCV perspective transform with H_pt. GazePointStatusToSaveModel bundles
 * a solver with its calibration points for serialization, and GazePointStatusBinder limits which
 * types deserialization may build.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using CameraAcquisitionLib;
using Emgu.CV;

namespace GlintPulilAnalyzerLib
{
    [Serializable]
    class GazePointModel
    {
        #region Model or solver

        /// <summary>
        /// Coefficients for screen X (a) and screen Y (b). If either is null, SolveScreenPoint
        /// returns PointF.Empty.
        /// </summary>
        public float[] a { get; set; }
        public float[] b { get; set; }

        /// <summary>
        /// SolveScreenPointHomography uses whatever H holds at the time of the call.
        /// </summary>
        private Matrix<double> _h = new Matrix<double>(3, 3);

        public Matrix<double> H
        {
            get
            {
                return _h;
            }
            set
            {
                _h = value;
            }
        }

        private Mat _h_pt = new Mat();
        public Mat H_pt
        {
            get
            {
                return _h_pt;
            }
            set
            {
                _h_pt = value;
            }
        }

        public PointF SolveScreenPoint(PointF GazeVector)
        {
            // A (0,0) gaze vector equals PointF.Empty and is treated as no measurement.
            if(a != null && b != null && GazeVector.IsEmpty == false)
            {
                float gazeX = GazeVector.X;
                float gazeY = GazeVector.Y;

                float screenX = 0;
                float screenY = 0;


                // Length 3 is linear: a {10,2,0} with gaze (3,4) gives X = 10 + 6 + 0 = 16. Only
                // a's length is checked here, so b must be at least as long.
                if(a.Length == 3)
                {
                    screenX = (this.a[0] + this.a[1] * gazeX + this.a[2] * gazeY);
                    screenY = (this.b[0] + this.b[1] * gazeX + this.b[2] * gazeY);
                }
                else
                {
                    // Length 5 adds the squares of X and Y.
                    if(a.Length == 5)
                    {
                        float gazeX2 = gazeX * gazeX;
                        float gazeY2 = gazeY * gazeY;

                        screenX = (this.a[0] + this.a[1] * gazeX + this.a[2] * gazeY + this.a[3] * gazeX2 + this.a[4] * gazeY2);
                        screenY = (this.b[0] + this.b[1] * gazeX + this.b[2] * gazeY + this.b[3] * gazeX2 + this.b[4] * gazeY2);
                    }
                    else
                    {
                        // Length 7 adds the X·Y product and an X²·Y² term. Any other length leaves
                        // (0,0), which equals PointF.Empty.
                        if (a.Length == 7 && b.Length == 7)
                        {
                            float gazeX2 = gazeX * gazeX;
                            float gazeY2 = gazeY * gazeY;
                            float gazeXV = gazeX * gazeY;

                            screenX = (this.a[0] + this.a[1] * gazeX + this.a[2] * gazeY + this.a[3] * gazeXV + this.a[4] * gazeX2 + this.a[5] * gazeY2 + this.a[6] * gazeX2 * gazeY2);
                            screenY = (this.b[0] + this.b[1] * gazeX + this.b[2] * gazeY + this.b[3] * gazeXV + this.b[4] * gazeX2 + this.b[5] * gazeY2 + this.b[6] * gazeX2 * gazeY2);
                        }
                    }
                }

                return new PointF() { X = screenX, Y = screenY };
            }
            return PointF.Empty;
        }

        /// <summary>
        /// Multiplies H by the gaze vector (x, y, 1) and divides the first two rows by the third.
        /// </summary>
        public PointF SolveScreenPointHomography(PointF GazeVector)
        {
            if(GazeVector.IsEmpty == false)
            {
                Matrix<double> gazeVector = new Matrix<double>(new double[,] { { GazeVector.X }, { GazeVector.Y }, { 1 } });

                var screenVector = H * gazeVector;

                // The third row is the homogeneous scale w, so a product of (200,100,2) maps to
                // (100,50).
                return new PointF() { X = (float)(screenVector[0, 0] / screenVector[2, 0]), Y = (float)(screenVector[1, 0] / screenVector[2, 0]) };
            }

            return PointF.Empty;
        }

        /// <summary>
        /// PerspectiveTransform divides by w, so it handles a full projective H_pt.
        /// </summary>
        public PointF SolveScreenPointPerspective(PointF GazeVector)
        {
            if(GazeVector.IsEmpty == false)
            {
                // PerspectiveTransform works on arrays, so a one-point array is passed in and its
                // only element is returned.
                var out_pt = CvInvoke.PerspectiveTransform(new PointF[] { new PointF(GazeVector.X, GazeVector.Y) }, _h_pt);

                return out_pt[0];
            }

            return PointF.Empty;
        }



        #endregion
    }



    /// <summary>
    /// Pairs a calibrated solver with the per-point data it was built from, for saving and
    /// reloading.
    /// </summary>
    [Serializable]
    class GazePointStatusToSaveModel
    {
        public GazePointModel GazePointModelSolver
        {
            get;
            set;
        }

        public List<CalibrationData> CalibrationDataPoints
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Lets the formatter build only the types a saved model holds, so stored calibration data
    /// cannot make it create any other object.
    /// </summary>
    sealed class GazePointStatusBinder : SerializationBinder
    {
        /// <summary>
        /// Allowed types are matched by FullName alone, so the assembly name in the stream is
        /// ignored. A new field type in any saved class must be added here, or reading throws
        /// SerializationException.
        /// </summary>
        static readonly Type[] savedTypes = { typeof(GazePointStatusToSaveModel), typeof(GazePointModel), typeof(CalibrationData), typeof(List<CalibrationData>),
            typeof(List<PointF>), typeof(List<double>), typeof(PointF), typeof(Point), typeof(CameraFrameSource), typeof(Matrix<double>), typeof(Mat) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            return savedTypes.FirstOrDefault(t => t.FullName == typeName) ?? throw new SerializationException("Not a type of saved calibration data: " + typeName);
        }
    }
}
