/*
 * Maps a gaze vector to a screen point with one of three fitted models: polynomial coefficients a
 * and b, a 3×3 homography H applied by hand, or an OpenCV perspective transform with H_pt. Each
 * solver returns PointF.Empty for an empty input, so a gaze vector of exactly (0,0) is treated as
 * no input. Which solver is used, and whether its coefficients or matrix are set, is left to the
 * caller.
 */
using System;
using Emgu.CV;
using Emgu.CV.Structure;
using System.Drawing;

using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

using System.Runtime.Serialization.Formatters.Binary;
using MathNet.Filtering.Median;

namespace GlintPupilAnalyzerLibV2
{
    [Serializable]
    internal class GazePointModel
    {
        private Matrix<double> _h = new Matrix<double>(3, 3);
        private Mat _h_pt = new Mat();



        /// <summary>
        /// Coefficients for the screen X; its length selects the polynomial: 3 is linear, 5 adds x²
        /// and y², and 7 adds xy and x²y².
        /// </summary>
        public float[] a
        {
            get;
            set;
        }



        public float[] b
        {
            get;
            set;
        }

        public Matrix<double> H
        {
            get { return _h; }
            set {  _h = value; }
        }

        public Mat H_pt
        {
            get { return _h_pt; }
            set { _h_pt = value; }
        }


        public PointF SolveScreenPoint(PointF GazeVector)
        {
            // Both coefficient arrays must be set, otherwise the result is PointF.Empty.
            if (a != null && b != null && !GazeVector.IsEmpty)
            {
               
                float x = GazeVector.X;
                float y = GazeVector.Y;

                float x_res = 0.0f;
                float y_res = 0.0f;
                
                // Only a's length is tested for the 3 and 5 cases, so b must have at least as many
                // entries as a.
                if (a.Length == 3)
                {
                    x_res = a[0] + a[1] * x + a[2] * y;
                    y_res = b[0] + b[1] * x + b[2] * y;
                }
                else if (a.Length == 5)
                {
                    float x2, y2;

                    x2 = x * x;
                    y2 = y * y;

                    // Example: a = {100, 2000, 0, 0, 0} with x = 0.1 gives x_res = 100 + 200 =
                    // 300.
                    x_res = a[0] + a[1] * x + a[2] * y + a[3] * x2 + a[4] * y2;
                    y_res = b[0] + b[1] * x + b[2] * y + b[3] * x2 + b[4] * y2;
                }
                else if (a.Length == 7 && b.Length == 7)
                {
                    float x2, y2, x_y;

                    x2 = x * x;
                    y2 = y * y;
                    x_y = x * y;


                    x_res = a[0] + a[1] * x + a[2] * y + a[3] * x_y + a[4] * x2 + a[5] * y2 + a[6] * x2 * y2;
                    y_res = b[0] + b[1] * x + b[2] * y + b[3] * x_y + b[4] * x2 + b[5] * y2 + b[6] * x2 * y2;
                }



                // Any length other than 3, 5, or 7 for both arrays falls through and returns
                // (0,0).
                return new PointF {X = x_res, Y = y_res };
            }
            else
                return PointF.Empty;
        }


        public PointF SolveScreenPointHomography(PointF GazeVector)
        {
            if (!GazeVector.IsEmpty)
            {
                // The gaze vector becomes the homogeneous column (x, y, 1) so that H can apply
                // translation and perspective.
                Matrix<double> PointToTransform = new Matrix<double>(new double[,] {
                                                                                        { GazeVector.X },
                                                                                        { GazeVector.Y },
                                                                                        { 1.0 }
                                                                                   });
                
                Matrix<double> ScreenGazePoint_M = H * PointToTransform;

                // Dividing by w projects back to 2D; with H as the identity w is 1 and the point
                // is unchanged, while w = 0 yields infinity or NaN.
                double w = ScreenGazePoint_M[2, 0];
                return new PointF { X = (float)(ScreenGazePoint_M[0, 0] / w), Y = (float)(ScreenGazePoint_M[1, 0] / w) };

            }
            else
                return PointF.Empty;
        }



        public PointF SolveScreenPointPerspective(PointF GazeVector)
        {
            if (!GazeVector.IsEmpty)
            {

                // Applies the projective mapping in H_pt through OpenCV on a one-point array and
                // takes its only element.
                PointF ScreenGazePoint = CvInvoke.PerspectiveTransform(new PointF[] { new PointF(GazeVector.X, GazeVector.Y) }, H_pt)[0];

                return ScreenGazePoint;
 
            }
            else
                return PointF.Empty;

        }
    }



   

}
