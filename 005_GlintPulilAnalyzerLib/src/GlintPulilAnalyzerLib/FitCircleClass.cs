using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GlintPulilAnalyzerLib {
    /// <summary>
    /// Classe statica che permette di individuare, appartnendo ad un insieme di punti, quale girondferenza ellittica approssima meglio l'insieme.
    /// </summary>
    class FitCircleClass
    {
        /// <summary>
        /// Classe statica che permette di individuare il miglior cerchio immerso in un insieme di punti
        /// </summary>
        /// <param name="points"></param>
        /// <param name="circle"></param>
        /// <param name="foundError"></param>
        /// <param name="maxIterations"></param>
        /// <param name="nPoints"></param>
        public static void FitCircle(System.Drawing.PointF[] points, out CircleF circle, out double foundError, int maxIterations = 10, int nPoints = 7)
        {
            // The result starts as an empty CircleF and is replaced only when an iteration's error
            // beats the current best, so with zero iterations the caller gets an empty circle and
            // infinite error.
            circle = new CircleF();
            double bestError = double.PositiveInfinity;
            // Seeding from a new Guid hash gives a different sample sequence on every call, even
            // for calls made within the same clock tick.
            Random rand = new Random(Guid.NewGuid().GetHashCode());
            List<int> bestOutliers = new List<int>();
            // iterations for RANSAC
            for (int i = 0; i < maxIterations; i++)
            {
                // get nPoints random point indices
                int[] indices = _getRandomIndices(rand, points.Length, Math.Min(nPoints, points.Length));
                // get the random points
                PointF[] chosen = _getArrayItems(points, indices);
                // fitting circle
                CircleF c;
                // The least-squares fit on the sample is the RANSAC hypothesis; every remaining
                // point is then scored against it.
                FindFitCircleF(chosen, out c);
                // by difinition of circle, 
                double threshold = 1;
                List<int> outliers = new List<int>();
                // error and number of inliers and outliers
                int nOutliers = 0, nInliers = 0;
                // The error sums only the residuals of outliers, so a candidate with more inliers
                // and the same outliers scores lower.
                double e = 0;
                // step on all points
                for (int j = 0; j < points.Length; j++)
                {
                    // get a single point
                    PointF singlePoint = points[j];
                    // if the point is not already chosen in the start phase
                    if(!indices.Contains(j))
                    {
                        // calculate the difference between the circle radious the the 
                        // distance between the point and the center
                        var diff = Math.Abs(Utils.Distance(c.Center, singlePoint) - c.Radius);
                        // if the difference is less than the distance
                        // the point is inside the circle
                        if (diff < threshold)
                            // cout the inlier
                            nInliers++;
                        else
                        {
                            // otherwise the point is an outlies and increase the number of outliers and the error
                            nOutliers++;
                            // Sampled points are skipped when scoring, so e measures only the
                            // points that did not shape the circle.
                            e += diff;
                            // add the point to the outleirs list if it is not already present
                            if (!bestOutliers.Contains(j))
                                outliers.Add(j);
                        }
                    }
                }
                // if the previously calculated error is less than the best found error
                if(e < bestError)
                {
                    // set the curther error as the best error
                    // set the current circle os the best circle
                    bestError = e;
                    // Early exit needs i > 1, so at least three hypotheses are tried, and fewer
                    // than one outlier per ten inliers.
                    circle = c;
                    // if the number of outliers divided by the numebr of inliers are less than 0.1 and if 
                    // the algorithm is at least at the second iteration
                    if (nInliers > 0 && (double)nOutliers / nInliers < 0.1 && i > 1)
                    {
                        // exit
                        break;
                    }
                }
            }
            // foundError is the summed outlier residual of the chosen circle, not a mean, so it
            // grows with the number of points.
            foundError = bestError;
        }

        /// <summary>
        /// Funzione statica per l'individuazione della migliore circonferenza che approssimi un insieme di punti EmguCV 
        /// EmguCV è una personalizzazione di OpenCV in C#.
        /// </summary>
        /// <param name="allPoints"></param>
        /// <param name="circle"></param>
        static public void FindFitCircleF(System.Drawing.PointF[] allPoints, out CircleF circle) {
            // Algebraic (Kasa) fit: x²+y² = A·x + B·y + C is solved by least squares through its
            // 3x3 normal equations.
            double sumX = 0, sumY = 0, sumXSquare = 0, sumYSquare = 0, sumXY = 0;
            double sumX3 = 0, sumY3 = 0, sumXSquareYSquare = 0;
            // With fewer than three points, or all points on one line, the normal matrix is
            // singular and the inverse gives no meaningful circle.
            double numPoints = allPoints.Length;
            foreach (var p in allPoints) {
                float x = p.X;
                float y = p.Y;

                sumX += x;
                sumY += y;
                // x and y are float, so the squares and cubes are computed in single precision
                // before being added to the double sums.
                sumXSquare += x * x;
                sumYSquare += y * y;
                sumXY += x * y;

                var xSquareySquare = x * x + y * y;
                sumX3 += x * xSquareySquare;
                sumY3 += y * xSquareySquare;

                sumXSquareYSquare += xSquareySquare;
            }


            double[] dataA = new double[] { sumXSquare , sumXY    , sumX,
                                            sumXY     , sumYSquare, sumY,
                                            sumX      , sumY      ,  numPoints   
            };
            double[] dataB = new double[] { sumX3, sumY3, sumXSquareYSquare };
            Mat A = new Mat(3, 3, DepthType.Cv64F, 1);
            A.SetTo(dataA);
            var B = new Mat(3, 1, DepthType.Cv64F, 1);
            B.SetTo(dataB);
            var C = new Mat(3, 3, DepthType.Cv64F, 1);

            //The function cvInvert inverts matrix A using the eigenvalue decomposition (A is symmetric)
            CvInvoke.Invert(A, C, DecompMethod.Eig);
            //X = C*B
            var X = new Mat(3, 1, DepthType.Cv64F, 1);
            CvInvoke.Gemm(C,
                          B,
                          1,
                          new Mat(),
                          0,
                          X);
            var constA = (float)BitConverter.ToDouble(X.GetData(0, 0), 0);
            var constB = (float)BitConverter.ToDouble(X.GetData(1, 0), 0);
            var constC = (float)BitConverter.ToDouble(X.GetData(2, 0), 0);
            // From x²+y² = Ax+By+C the center is (A/2, B/2) and r = sqrt(4C+A²+B²)/2; for example
            // A=4, B=6, C=3 gives center (2,3) and r = sqrt(12+16+36)/2 = 4.
            circle = new CircleF { Center = new PointF(constA / 2, constB / 2), Radius = (float)Math.Sqrt(4 * constC + constA * constA + constB * constB) / 2 };
        }

        /// <summary>
        /// Calcola degli indici casuali
        /// </summary>
        /// <param name="rand">Il generatore di indici casuali</param>
        /// <param name="maxValue">Il massimo indice possibile</param>
        /// <param name="indexCount">Il numero di indici da calcollare</param>
        /// <param name="minValue">Il minimo indice possibile</param>
        /// <param name="except">Gli indici esclusi</param>
        /// <returns>Un array di indici casuali diversi</returns>
        private static int[] _getRandomIndices(Random rand, int maxValue, int indexCount, int minValue = 0, int[] except = null)
        {
            // Indices fall in [minValue, maxValue); indexCount must not exceed the number of
            // allowed distinct indices or the retry loop never ends.
            int[] indices = new int[indexCount];
            except = except != null ? except : new int[0];
            bool found = false;
            for (int i = 0; i < indexCount; i++)
            {
                do
                {
                    found = false;
                    int index = rand.Next(minValue, maxValue);
                    if (!except.Contains(index))
                    {
                        // When a drawn index is in except, found stays false and the loop exits,
                        // so the slot keeps its previous value and excluded indices are not truly
                        // skipped.
                        indices[i] = index;
                        for (int j = 0; j < i; j++)
                        {
                            if (indices[i] == indices[j])
                            {
                                found = true;
                            }
                        }
                    }
                } while (found);
            }
            return indices;
        }

        /// <summary>
        /// Classe statica che partendo da un array di indici ed ad un array di punti, restituisce il sottoinsieme 
        /// che ha per indici quelli indicati dall'array passato.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array">l'array inziale</param>
        /// <param name="indices">gli indici passati</param>
        /// <returns>Il sottoinsieme di punti </returns>
        private static T[] _getArrayItems<T>(T[] array, int[] indices)
        {
            // When asked for at least as many items as the array holds, the whole array is
            // returned as the same instance, not a copy.
            if (indices.Length >= array.Length) return array;
            T[] ret = new T[indices.Length];
            int i = 0;
            foreach(int index in indices)
            {
                ret[i] = array[index];
                i++;
            }
            return ret;
        }

    }
}
