/*
 * Finds a pupil outline in an eye frame by casting rays outward from seed points, taking one
 * brightness-change point per ray, and keeping the resulting point cloud only if its area, its
 * similarity to Utils.CircleShape and its position relative to the glint blobs pass fixed limits.
 * FindPupilDark handles a dark pupil between two glints and can move a later seed using the rays
 * found from the previous seed. FindPupilBright handles a bright pupil near one glint from a
 * single seed. Pixels are read as bytes from ActualFrameInfo.FramePointer in row-major order, with
 * the image width as stride. That buffer must therefore hold the frame whose size the Mat argument
 * gives. FitCircleClass supplies the algebraic least-squares circle fit that both searches end
 * with, plus a random-subset loop around it.
 */
using System;
using System.Drawing;
using System.Linq;
using Emgu.CV;
using Emgu.CV.Util;
using System.Collections.Generic;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using MathNet.Filtering;
using System.Threading.Tasks;
using System.Security;
using System.Runtime.ExceptionServices;
using MathNet.Numerics;


namespace GlintPulilAnalyzerLib
{
    internal static class PupilFinder
    {
        /// <summary>
        /// Used only by the bright search: a ray length computed from the glint width is kept only
        /// if it exceeds this value.
        /// </summary>
        static int maxRayLengthDark = 100;
        /// <summary>
        /// Fallback ray length for the bright search, used when the width-based length is not above
        /// maxRayLengthDark.
        /// </summary>
        static int maxRayLengthBright = 70;
        static ParallelOptions parallelOptions = new ParallelOptions()
        {
            MaxDegreeOfParallelism = 1
        };
        /// <summary>
        /// Signed PointPolygonTest distance, negative outside a contour. Points within 3 px outside
        /// a glint contour, or anywhere inside it, count as inside the glint; the bright ray needs
        /// to stay further out than this.
        /// </summary>
        private static double minDistForInsideGlint = -3;
        /// <summary>
        /// Number of earlier bright hits the dark ray search needs before a further hit selects a
        /// point.
        /// </summary>
        private static int minUp = 1;
        private static int maxDistanceAfterGlint = 20;
        /// <summary>
        /// Chooses between the strict area and shape limits in FindPupilBright and the looser
        /// alternative branch.
        /// </summary>
        static bool DEFINITIVE = true;

        /// <summary>
        /// Casts raysNumber rays from each seed over the shared frame buffer and pools every hit
        /// into one cloud. The cloud is filtered by area, circle similarity and distance to the
        /// glints, reduced to its convex hull and smoothed with inserted curve points. A
        /// least-squares circle is then fitted to it, and the result is null unless every check
        /// passes. The attribute lets the AccessViolationException catch below see corrupted-state
        /// exceptions on runtimes that honor it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static unsafe MyCvBlob FindPupilDark(Point[] seed, Mat image, MyCvBlob glint1Rect, MyCvBlob glint2Rect, double[] min, double[] max, out PointF[] rawPoints, int raysNumber = 18)
        {
            MyCvBlob fittingResult = null;
            rawPoints = new PointF[0];

            Rectangle imageRectangle = new(new Point(0, 0), image.Size);

            // A glint whose bounding box lies wholly outside the frame ends the search before any
            // pixel is read.
            if (!imageRectangle.IntersectsWith(glint1Rect.BoundingBox) || !imageRectangle.IntersectsWith(glint2Rect.BoundingBox))
                return fittingResult;

            // Rounded mean of the two glint centroids. Below, it only sets the horizontal
            // direction in which a seed between the glints is nudged.
            Point bariPupilAProbable = Point.Round(Utils.GetMeanPoint(glint1Rect.Centroid, glint2Rect.Centroid, 1, 1));

            // Slots are grouped per seed: ray j of seed h sits at h*raysNumber+j. With 18 rays and
            // 3 seeds there are 54 slots, and seed 2, ray 5 lands at 41.
            PointF[] rays = new PointF[raysNumber * seed.Length];
            double[] radius = new double[raysNumber * seed.Length];
            double[] angles = new double[raysNumber * seed.Length];
            double shapeFactor2 = 0;

            VectorOfPointF contourPoints = new VectorOfPointF();
            int numberOfRaysFound = 0;

            int startValueOfrSpecial = 0;
            int endValueOfrSpecial = raysNumber;
            for (int h = 0; h < seed.Length; h++)
            {
                // An empty seed is not searched; later seeds are checked against brightness and
                // glint overlap below.
                bool doSearch = !seed[h].IsEmpty;

                // Seed 0 is searched as given; only later seeds are validated and possibly moved.
                if (h > 0 && doSearch)
                {
                    // A seed pixel must be darker than this to be searched.
                    byte seedThreshold = 200;

                    // Both glint blobs stay locked while the seed is tested against their
                    // centroids and contours, and while it may be moved.
                    lock (glint1Rect)
                    {
                        lock (glint2Rect)
                        {
                            double distSeedGlint1 = Utils.Distance(seed[h], glint1Rect.Centroid);
                            double distSeedGlint2 = Utils.Distance(seed[h], glint2Rect.Centroid);
                            bool isInsideG1 = false, isInsideG2 = false;

                            double distSeedEllipseG1 = Emgu.CV.CvInvoke.PointPolygonTest(glint1Rect.Contour, seed[h], true);
                            double distSeedEllipseG2 = Emgu.CV.CvInvoke.PointPolygonTest(glint2Rect.Contour, seed[h], true);

                            // Only the glint whose centroid is nearer is tested. A seed 2 px
                            // outside glint1's contour gives -2, which is at least -3, so it
                            // counts as inside.
                            isInsideG1 = distSeedGlint1 <= distSeedGlint2 ? distSeedEllipseG1 >= minDistForInsideGlint : false;
                            isInsideG2 = distSeedGlint2 <= distSeedGlint1 ? distSeedEllipseG2 >= minDistForInsideGlint : false;

                            // Row-major offset: in a 640-wide frame, seed (10,5) reads byte
                            // 5*640+10 = 3210.
                            unchecked { seedValue = ActualFrameInfo.FramePointer[seed[h].Y * image.Width + seed[h].X]; }

                            doSearch = seedValue < seedThreshold && !isInsideG1 && !isInsideG2;
                            if (!doSearch)
                            {
                                // Takes the previous seed's block of rays and picks the point
                                // lowest in the image, which has the largest Y. Rays that were not
                                // found in that block hold (0,0).
                                PointF lowestRayPoint = rays.Skip((h - 1) * raysNumber).Take(raysNumber).OrderByDescending(p => p.Y).ToArray()[0];

                                // The checks run left first, then right. A point between the two
                                // glint centroids is treated as above them.
                                bool isLeft = lowestRayPoint.X <= glint1Rect.Centroid.X;
                                bool isRight = lowestRayPoint.X >= glint2Rect.Centroid.X;

                                bool isUp = !isLeft && !isRight;
                                if (isUp)
                                {
                                    // Moves the seed 2 px toward the predicted point's X (0 if X
                                    // is equal) and 1 px up. For example, a lowest point rounding
                                    // to (100,81) with predicted X 110 gives a new seed at
                                    // (102,80).
                                    int sign = Math.Sign(bariPupilAProbable.X - lowestRayPoint.X) * 2;
                                    seed[h] = Point.Add(Point.Round(lowestRayPoint), new Size(sign, -1));
                                }
                                else if (isLeft)
                                {
                                    // Places the seed just left of glint1's box and one row past
                                    // its Bottom edge; the right case mirrors this at glint2.
                                    seed[h] = new Point(glint1Rect.BoundingBox.Left - 2, glint1Rect.BoundingBox.Bottom + 1);
                                }
                                else if (isRight)
                                {
                                    seed[h] = new Point(glint2Rect.BoundingBox.Right + 2, glint2Rect.BoundingBox.Bottom + 1);
                                }

                                // The moved seed is re-tested with the same nearer-glint rule and
                                // margin as before.
                                distSeedGlint1 = Utils.Distance(seed[h], glint1Rect.Centroid);
                                distSeedGlint2 = Utils.Distance(seed[h], glint2Rect.Centroid);
                                distSeedEllipseG1 = Emgu.CV.CvInvoke.PointPolygonTest(glint1Rect.Contour, seed[h], true);
                                distSeedEllipseG2 = Emgu.CV.CvInvoke.PointPolygonTest(glint2Rect.Contour, seed[h], true);

                                isInsideG1 = distSeedGlint1 <= distSeedGlint2 ? distSeedEllipseG1 >= minDistForInsideGlint : false;
                                isInsideG2 = distSeedGlint2 <= distSeedGlint1 ? distSeedEllipseG2 >= minDistForInsideGlint : false;

                                try
                                {
                                    // The moved seed can lie outside the frame buffer. In that
                                    // case the whole search returns null.
                                    if (!imageRectangle.Contains(seed[h]))
                                        return null;
                                    seedValue = ActualFrameInfo.FramePointer[seed[h].Y * image.Width + seed[h].X];
                                }
                                catch (AccessViolationException e)
                                {
                                    return null;
                                }
                                // If the moved seed still fails, this seed's slots keep their
                                // default (0,0) values and are dropped when the cloud is filtered.
                                doSearch = seedValue < seedThreshold && !isInsideG1 && !isInsideG2;

                            }
                        }
                    }
                }

                if (doSearch)
                {

                    double minSeed = min[h];

                    // The upper reference is floored at 20, so the ray's bright threshold (90% of
                    // it) is at least 18. A max of 12 becomes 20.
                    double maxSeed = max[h] >= 20 ? max[h] : 20;

                    numberOfRaysFound = 0;
                    // j is a double, so j/raysNumber divides as floating point. With 18 rays, j=3
                    // gives 2π*3/18 = 60 degrees.
                    for (double j = startValueOfrSpecial; j < endValueOfrSpecial; j++)
                    {
                        int index = h * raysNumber + (int)j;
                        double angleInRadiants = ((2 * Math.PI) * (j / raysNumber));

                        double radiusOfPi = 0;
                        PointF pointSelected = new PointF();
                        pointSelected = _raySearchDark(seed[h], angleInRadiants, image.Size, glint1Rect, glint2Rect, minSeed, maxSeed, out radiusOfPi);

                        if (!pointSelected.IsEmpty)
                        {
                            radius[index] = radiusOfPi;
                            angles[index] = angleInRadiants;
                            rays[index] = pointSelected;
                            numberOfRaysFound++;
                        }
                        else
                        {
                            // A -1 radius and angle plus an empty point mark a ray with no hit.
                            radius[index] = -1;
                            angles[index] = -1;
                            rays[index] = PointF.Empty;
                        }

                    }
                }
            }

            // Hits from all seeds are pooled into one cloud, and the empty markers disappear here.
            rays = rays.Where(p => !p.IsEmpty).ToArray();

            int lenght = rays.Length;

            // At least 7 pooled hits are needed before any shape test runs.
            if (rays.Length >= 7)
            {
                PointF[] bluePointsToDraw = rays;
                PointF[] redPointsToDraw = new PointF[0];

                rawPoints = rays;

                contourPoints = new VectorOfPointF(bluePointsToDraw);
                // Centroid of the polygon formed by the points in their pooled order, as computed
                // from contour moments.
                MCvPoint2D64f GB = Emgu.CV.CvInvoke.Moments(contourPoints, false).GravityCenter;
                PointF gravityBari = Utils.ToPointF(GB);
                Double croceness;

                double contourArea = Emgu.CV.CvInvoke.ContourArea(contourPoints, false);
                // Average of the two glint bounding-box areas. Boxes of 6x6 and 4x4 give
                // (36+16)>>1 = 26, which the contour area must exceed.
                int meanGlintArea = (glint1Rect.BoundingBox.Width * glint1Rect.BoundingBox.Height) + (glint2Rect.BoundingBox.Width * glint2Rect.BoundingBox.Height);
                meanGlintArea = meanGlintArea >> 1;
                double limitSizeMin = meanGlintArea;
                double limitSizeMax = double.PositiveInfinity;
                if (contourArea > limitSizeMin && contourArea < limitSizeMax)
                {
                    // MatchShapes returns 0 for identical shapes and grows with difference, so
                    // larger values are rejected.
                    croceness = Emgu.CV.CvInvoke.MatchShapes(contourPoints, Utils.CircleShape, ContoursMatchType.I1, 0);

                    if (croceness <= 0.7)
                    {
                        PointF Glint1 = glint1Rect.Centroid;
                        PointF Glint2 = glint2Rect.Centroid;
                        PointF baricento = Utils.GetMeanPoint(Glint1, Glint2);
                        double glintDistance = Utils.Distance(Glint1, Glint2);
                        // The cloud's centroid must lie near the glints. With centroids 20 px
                        // apart, it must be within 90 px of their midpoint.
                        if ((Utils.Distance(gravityBari, baricento) < (glintDistance * 4.5)))
                        {
                            redPointsToDraw = Emgu.CV.CvInvoke.ConvexHull(bluePointsToDraw, false);

                            // Hull points within 5 px of either glint centroid are removed.
                            redPointsToDraw = redPointsToDraw.Where(p => Utils.Distance(p, Glint1) >= 5 && Utils.Distance(p, Glint2) >= 5).ToArray();

                            rawPoints = redPointsToDraw;

                            contourPoints = new VectorOfPointF(redPointsToDraw);

                            shapeFactor2 = Emgu.CV.CvInvoke.MatchShapes(contourPoints, Utils.CircleShape, ContoursMatchType.I1, 0);

                            float rapporto = 0;
                            bool go = false;
                            RotatedRect rr = RotatedRect.Empty;
                            // FitEllipse needs at least 5 points, so smaller sets skip it.
                            if (contourPoints.Size >= 5)
                            {
                                rr = Emgu.CV.CvInvoke.FitEllipse(contourPoints);
                                rapporto = rr.Size.Width / rr.Size.Height;
                                go = rapporto < 1.25 && rapporto > 0.75;
                            }


                            // If the filtered hull is not convex, no pupil is returned.
                            if (Emgu.CV.CvInvoke.IsContourConvex(new VectorOfPointF(redPointsToDraw)))
                            {
                                var contourConvexHull = new VectorOfPointF();
                                // An epsilon of 0.005 px merges only points that are almost
                                // exactly collinear.
                                Emgu.CV.CvInvoke.ApproxPolyDP(new VectorOfPointF(redPointsToDraw), contourConvexHull, 0.005, true);
                                redPointsToDraw = contourConvexHull.ToArray();
                                List<PointF> ps = new List<PointF>();

                                List<PointF> lp = redPointsToDraw.ToList();
                                // The neighbor walk below treats list order as contour adjacency,
                                // so the points are sorted first.
                                lp = CurveApproximation.ClockwiseSort(lp);

                                // Control-point offsets: two and one positions behind, and one and
                                // two ahead, of the current point. pace is passed to
                                // GetBezierPoint.
                                float pace = .01f;
                                int xM2 = 2;
                                int xM1 = 1;
                                int x0 = 1;
                                int x1 = 2;
                                // The loop stops one short, so the last sorted point is never
                                // added directly.
                                for (int k1 = 0; k1 < (lp.Count - 1); k1++)
                                {
                                    // Indices wrap around. With 10 points, k1=0 has previous 9 and
                                    // next 1.
                                    int k2 = k1 == 0 ? lp.Count - 1 : k1 - 1;
                                    int k3 = k1 == lp.Count - 1 ? 0 : k1 + 1;
                                    bool isNearPrevious = Utils.Distance(lp[k1], lp[k2]) <= 10, isNearNext = Utils.Distance(lp[k1], lp[k3]) <= 10;
                                    // A point whose neighbors on both sides are within 10 px is
                                    // kept as is.
                                    if (isNearPrevious && isNearNext)
                                    {
                                        ps.Add(lp[k1]);
                                    }
                                    else if (isNearPrevious)
                                    {
                                        // When only the previous neighbor is near, the point is
                                        // kept and one GetBezierPoint result is added after it.
                                        // For example, with 10 points and k1=0 the control indices
                                        // are 8, 9, 1 and 2; with k1=8, k5 wraps to 0. Points
                                        // whose previous neighbor is farther than 10 px are
                                        // dropped.
                                        int km2 = k1 - xM2 < 0 ? lp.Count + k1 - xM2 : k1 - xM2;
                                        int km1 = k1 - xM1 < 0 ? lp.Count + k1 - xM1 : k1 - xM1;
                                        int k4 = k1 + x0 > lp.Count - 1 ? ((k1 + x0) - lp.Count) : (k1 + x0);
                                        int k5 = k1 + x1 > lp.Count - 1 ? ((k1 + x1) - lp.Count) : (k1 + x1);

                                        ps.Add(lp[k1]);
                                        PointF newV = CurveApproximation.GetBezierPoint(lp[k4], lp[k5], lp[km2], lp[km1], pace);
                                        ps.Add(newV);
                                    }
                                }
                               
                                // Sorting again places the inserted curve points among the kept
                                // ones.
                                ps = CurveApproximation.ClockwiseSort(ps);

                                redPointsToDraw = ps.ToArray();

                                rawPoints = redPointsToDraw;

                                // The comparison is strict, so at least 8 smoothed points are
                                // required.
                                int minPoints = 7;
                                if (redPointsToDraw.Length > minPoints)
                                {
                                    // The box comes from the filtered hull, not from the smoothed
                                    // points, and is enlarged by 1.25.
                                    RectangleF contathresBR = Utils.IncreaseDimension(Utils.ToRectangleF(Emgu.CV.CvInvoke.BoundingRectangle(contourPoints)), 1.25, true);
                                    CircleF foundCircle = new CircleF();
                                    double error;
                                    bool isPupil = false;
                                    double minSquare = 0;

                                    // Using one iteration and a sample size equal to the point
                                    // count makes FitCircle a single least-squares fit over every
                                    // point. Its reported error is then 0, which is why the error
                                    // is recomputed below.
                                    FitCircleClass.FitCircle(redPointsToDraw, out foundCircle, out error, maxIterations: 1, nPoints: redPointsToDraw.Length);
                                    // Every point was used for the fit, so the error is measured over all of them.
                                    error = redPointsToDraw.Select(p => Math.Abs(Utils.Distance(foundCircle.Center, p) - foundCircle.Radius)).Where(d => d >= 1).Sum();

                                    // 20 samples on the fitted circle form the contour of the
                                    // returned blob.
                                    PointF[] circlePoints = Utils.GetPointsFInCircle(foundCircle, 20);
                                    VectorOfPointF blobT = new VectorOfPointF(circlePoints);

                                    // A circle whose center falls outside the enlarged hull box is
                                    // rejected.
                                    isPupil = contathresBR.Contains(Point.Round(foundCircle.Center));
                                    if (isPupil)
                                    {
                                        // The summed error must stay below 40% of the radius. A
                                        // radius of 15 allows less than 6.
                                        if (error < (minSquare = (foundCircle.Radius * 0.4)))
                                        {
                                            fittingResult = new MyCvBlob(blobT, foundCircle.Center);
                                        } 
                                    }
                                }

                            }
                        }
                    }
                }
            }
            return fittingResult;
        }

        /// <summary>
        /// Shared static written during FindPupilDark's seed check; it holds the last seed
        /// brightness tested.
        /// </summary>
        private static byte seedValue;

        /// <summary>
        /// Walks one pixel per step along the angle, comparing each sample with 90% of max. The
        /// second qualifying sample decides the boundary point; no qualifying pair, a glint, or the
        /// frame edge gives an empty point and radius -1.
        /// </summary>
        private static unsafe PointF _raySearchDark(Point seed, double radiant, Size imageSize, MyCvBlob glint1Rect, MyCvBlob glint2Rect, double min, double max, out double radius)
        {
            Rectangle imageRectangle = new(new Point(0, 0), imageSize);
            radius = -1;
            // Only negative seed coordinates are rejected here; the caller keeps the seed inside
            // the frame.
            if (seed.X < 0 || seed.Y < 0)
                return PointF.Empty;
            byte pixelValue = ActualFrameInfo.FramePointer[seed.Y * imageRectangle.Width + seed.X];
            PointF old = seed, pointDarkSelected = PointF.Empty;
            PointF maybePointForGood = Point.Empty;
            int up = 0;
            // The maximum ray length is 15 times the truncated glint distance. A distance of 20.7
            // allows steps 1 to 299; coincident glints allow no steps.
            int maxDist = (int)Utils.Distance(glint1Rect.Centroid, glint2Rect.Centroid);
            for (int radToMax = maxDist * 15, i = 1; i < radToMax; i++)
            {
                int radMinus = i;
                // Image Y grows downward, so an angle of π/2 points down the frame.
                PointF newPoint = new PointF((seed.X) + (float)((Math.Cos(radiant) * radMinus)), (seed.Y) + (float)((Math.Sin(radiant) * (radMinus))));

                Point newPointAsPoint = Point.Round(newPoint);
                if (!(imageRectangle.Contains(newPointAsPoint) && maxDistanceAfterGlint >= 0))
                    break;
                byte newValue = ActualFrameInfo.FramePointer[newPointAsPoint.Y * imageRectangle.Width + newPointAsPoint.X];

                double distNewPointGlint1 = Utils.Distance(newPointAsPoint, glint1Rect.Centroid);
                double distNewPointGlint2 = Utils.Distance(newPointAsPoint, glint2Rect.Centroid);
                // Unlike the seed check, there is no margin here. Only points strictly inside or
                // on the nearer glint's contour count.
                bool isInsideG1 = distNewPointGlint1 <= distNewPointGlint2 ? CvInvoke.PointPolygonTest(glint1Rect.Contour, newPoint, true) >= 0 : false;
                bool isInsideG2 = distNewPointGlint2 <= distNewPointGlint1 ? CvInvoke.PointPolygonTest(glint2Rect.Contour, newPoint, true) >= 0 : false;

                // Entering a glint ends the ray unless that pixel is 0.
                if ((isInsideG1 || isInsideG2) && newValue != 0)
                    break;
                bool isHere = newValue >= max * 0.90;

                if (isHere)
                {
                    // up is never reset, so the two qualifying samples need not be adjacent. The
                    // second one anywhere along the ray selects.
                    if (up == minUp)
                    {
                        // A selecting hit within 2 px of the seed yields no point.
                        if (radMinus <= 2) break;
                        radius = radMinus;
                        // The newer sample wins only if it is more than 1.5 times the previous
                        // one. Previous 40 and new 70 give 1.75, so the new point is chosen. A
                        // previous value of 0 divides to infinity, which also picks the new point.
                        pointDarkSelected = (float)newValue / pixelValue > 1.5 ? newPoint : old;
                        break;
                    }
                    maybePointForGood = newPoint;
                    up++;
                }
                // The previous sample's value and position feed the ratio test above.
                pixelValue = newValue;
                old = newPoint;
            }
            return pointDarkSelected;
        }

        /// <summary>
        /// Casts raysNumber rays from one seed and keeps the cloud if its area lies within limits
        /// set by the glint area and its shape is close to Utils.CircleShape. The result is a blob
        /// sampled from a least-squares circle fitted to the raw hits. pupilGoodness stays -1
        /// unless the area test passes.
        /// </summary>
        public static MyCvBlob FindPupilBright(Point seed, Mat image, MyCvBlob glintRect, double min, double max, out PointF[] rawPoints, out double pupilGoodness, int raysNumber = 18)
        {
            MyCvBlob fittingResult = null;
            rawPoints = new PointF[0];
            pupilGoodness = -1;
            PointF[] rays = new PointF[raysNumber];
            double[] radius = new double[raysNumber];
            double[] angles = new double[raysNumber];

            var data = image.GetData();

            for (double j = 0; j < raysNumber; j++)
            {
                int index = (int)j;
                double angleInRadiants = ((2 * Math.PI) * (j / raysNumber));

                double radiusOfPi = 0;
                PointF pointSelected = new PointF();
                pointSelected = _raySearchBRIGHT(seed, angleInRadiants, data, image.Size, glintRect, min, max, out radiusOfPi);

                if (!pointSelected.IsEmpty)
                {
                    radius[index] = radiusOfPi;
                    angles[index] = angleInRadiants;
                    rays[index] = pointSelected;
                }
                else
                {
                    radius[index] = -1;
                    angles[index] = -1;
                    rays[index] = PointF.Empty;
                }

            }
            // Found points, radii and angles are filtered separately, each by its own marker.
            rays = rays.Where(p => !p.IsEmpty).ToArray();
            radius = radius.Where(p => p != -1).ToArray();
            angles = angles.Where(p => p != -1).ToArray();

            // A seed with no hits returns null at once.
            if (rays.Length == 0)
                return fittingResult;
            int lenght = rays.Length;

            rays = rays.Where(p => !p.IsEmpty).ToArray();

            if (rays.Length >= 7)
            {
                PointF[] bluePointsToDraw = rays;
                PointF[] redPointsToDraw = new PointF[0];

                VectorOfPointF contourPoints = new VectorOfPointF(bluePointsToDraw);
                double contourArea = Emgu.CV.CvInvoke.ContourArea(contourPoints, false);
                double glintArea = glintRect.Area;

                rawPoints = bluePointsToDraw;

                // With DEFINITIVE set, a glint area of 10 allows contour areas strictly between
                // 200 and 1500.
                double minLimit = DEFINITIVE ? glintArea * 20 : 10;
                double maxLimit = DEFINITIVE ? (glintArea * 150) : double.MaxValue;
                if (contourArea > minLimit && contourArea < maxLimit)
                {

                    // The shape score is reported once the area passes, even if the stricter check
                    // below then rejects the cloud.
                    pupilGoodness = Emgu.CV.CvInvoke.MatchShapes(Utils.CircleShape, contourPoints, ContoursMatchType.I3, 0);

                    Double croceness;

                    contourPoints = new VectorOfPointF();

                    if (DEFINITIVE)
                        Emgu.CV.CvInvoke.ApproxPolyDP(new VectorOfPointF(bluePointsToDraw), contourPoints, 0.005, true);
                    else contourPoints = new VectorOfPointF(bluePointsToDraw);

                    // The strict branch compares the simplified polygon with method I3 at a limit
                    // of 0.2. The other branch compares the raw points with method I1 at a limit
                    // of 0.5.
                    if (DEFINITIVE ?
                        (croceness = Emgu.CV.CvInvoke.MatchShapes(Utils.CircleShape, contourPoints, ContoursMatchType.I3, 0)) <= 0.2
                        : (croceness = Emgu.CV.CvInvoke.MatchShapes(contourPoints, Utils.CircleShape, ContoursMatchType.I1, 0)) <= 0.5
                        )
                    {
                        CircleF foundCircle2 = new CircleF();
                        // The circle is fitted to the raw ray hits, not to the simplified polygon.
                        FitCircleClass.FindFitCircleF(bluePointsToDraw, out foundCircle2);


                        // The returned outline is raysNumber points sampled on the fitted circle.
                        redPointsToDraw = Utils.GetPointsFInCircle(foundCircle2, raysNumber);
                        rawPoints = redPointsToDraw;

                        fittingResult = new MyCvBlob(new VectorOfPointF(redPointsToDraw));
                    }
                }
            }

            return fittingResult;
        }
        
        /// <summary>
        /// Steps outward along the angle, with offsets truncated to whole pixels. It stops at the
        /// third consecutive sample that is darker than 75% of max and more than 2 px from the
        /// seed, and returns the second of those three. If the frame edge or the glint margin comes
        /// first, it returns an empty point.
        /// </summary>
        private static unsafe PointF _raySearchBRIGHT(Point seed, double radiant, byte[] imageData, Size imageSize, MyCvBlob glintRect, double min, double max, out double radius)
        {
            Rectangle imageRectangle = new(new Point(0, 0), imageSize);
            radius = -1;

            // Dark threshold: with a max of 200, samples below 150 count.
            double thresholdValue = max * 0.75;

            // The seed pixel is read without a bounds check, so the seed must lie inside the
            // frame.
            byte pixelValue = ActualFrameInfo.FramePointer[seed.Y * imageRectangle.Width + seed.X];
            byte oldValue = pixelValue;

            Point oldPoint = seed, pointBrightSelected = Point.Empty;
            byte pixelGap = 0;

            Point maybePointForGap = Point.Empty;
            byte[] s = new byte[maxRayLengthBright];
            s[0] = pixelValue;
            bool signalDown = false;
            int up = 0;
            int minUp = 2;
            // Eight times the glint box width is kept only when above 100; otherwise the length is
            // 70. A width of 10 gives 70, and a width of 15 gives 120.
            int lenght = glintRect.BoundingBox.Width * 8;
            lenght = lenght > maxRayLengthDark ? lenght : maxRayLengthBright;

            for (int radToMax = lenght, i = 1; i < radToMax; i++)
            {
                int radMinus = i;
                // The int cast truncates toward zero, so an offset of -0.7 becomes 0.
                Point newPointAsPoint = new Point(seed.X + (int)(Math.Cos(radiant) * radMinus), seed.Y + (int)(Math.Sin(radiant) * radMinus));

                double distNewEllipse = Emgu.CV.CvInvoke.PointPolygonTest(glintRect.Contour, newPointAsPoint, true);

                // The ray continues only while it stays more than 3 px outside the glint contour.
                // Reaching that margin ends the ray with no result.
                if (!(imageRectangle.Contains(newPointAsPoint) && distNewEllipse < minDistForInsideGlint))
                    break;

                byte newValue = ActualFrameInfo.FramePointer[newPointAsPoint.Y * imageRectangle.Width + newPointAsPoint.X];

                if (signalDown == true)
                {
                    signalDown = false;
                    if (pixelGap - newValue > 1)
                    {
                        break;
                    }
                    else
                        up = 0;
                }

                bool isHere = false;
                // A bright sample resets up to 0 in the else branch, so dark samples must be
                // consecutive.
                isHere = newValue < thresholdValue && radMinus > 2;
                if (isHere)
                {
                    // For example, dark samples at steps 10, 11 and 12 return the step-11 point
                    // with radius 12.
                    if (up == minUp)
                    {
                        radius = radMinus;
                        pointBrightSelected = up > 0 ? maybePointForGap : newPointAsPoint;
                        break;
                    }
                    maybePointForGap = newPointAsPoint;
                    up++;
                }
                else up = 0;

                oldValue = pixelValue;
                pixelValue = newValue;

                oldPoint = newPointAsPoint;
            }
            return pointBrightSelected;
        }
    }


    /// <summary>
    /// Circle fitting used by both pupil searches. FindFitCircleF solves the algebraic fit, and
    /// FitCircle repeats it on random subsets and scores each result on the points left out.
    /// </summary>
    internal class FitCircleClass
    {
        /// <summary>
        /// Fits the circle.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="circle">The circle.</param>
        /// <param name="foundError">The found error.</param>
        /// <param name="maxIterations">The max iterations.</param>
        /// <param name="nPoints">The n points.</param>
        public static void FitCircle(PointF[] points, out CircleF circle, out double foundError, int maxIterations = 10, int nPoints = 7)
        {
            // The error starts at infinity, so the first iteration's circle is always accepted.
            foundError = double.PositiveInfinity;

            circle = new CircleF();
            // Seeding from a new GUID hash makes successive calls draw different subsets.
            Random r = new Random(Guid.NewGuid().GetHashCode());

            List<int> goodIndices = new List<int>();
            PointF[] stepPoint;

            int[] randomizer;
            int bestInCount = 0;
            int bestOutCount = 0;
            int countForDiv = 0;
            double totError;

            for (countForDiv = 0; countForDiv < maxIterations; countForDiv++)
            {
                // The sample size is capped at the point count; a sample of every point gives a
                // random ordering of them all.
                randomizer = _getRandomIndices(r, points.Length, Math.Min(nPoints, points.Length));

                stepPoint = _getArrayItems(points, randomizer);

                FindFitCircleF(stepPoint, out CircleF circle2);


                // A point within 1 px of the candidate circle counts as an inlier.
                double disFromCirlce = 1;

                List<int> newBorns = new List<int>();

                bestInCount = 0;
                bestOutCount = 0;
                totError = 0;

                // Only points outside the sample are scored. When the sample covers every point,
                // totError is 0 and the first circle is kept.
                for (int i = 0; i < points.Length; i++)
                {
                    var point = points[i];
                    if (!randomizer.Contains(i))
                    {
                        double distance = Math.Abs(Utils.Distance(circle2.Center, point) - circle2.Radius);
                        if (distance < disFromCirlce)
                            bestInCount++;
                        else
                        {
                            bestOutCount++;
                            totError += distance;
                            if (!goodIndices.Contains(i))
                                newBorns.Add(i);
                        }
                    }
                }

                if (totError < foundError)
                {
                    foundError = totError;
                    circle = circle2;
                    // Stopping early needs an improved circle, an iteration index above 1 and
                    // fewer than one outlier per ten inliers. For example, 40 inliers and 3
                    // outliers give 0.075, so the loop stops.
                    if (bestInCount > 0 && (double)bestOutCount / bestInCount < 0.1 && countForDiv > 1) break;
                }
            }
        }
        
        /// <summary>
        /// Fits x²+y² = a·x + b·y + c by least squares. The center is (a/2, b/2) and r² = c + a²/4
        /// + b²/4. Each point's squares and products are computed in float before being summed into
        /// doubles.
        /// </summary>
        public static void FindFitCircleF(PointF[] allPoints, out CircleF circle)
        {
            double sumX = 0;
            double sumY = 0;
            double sumXSqr = 0;
            double sumYSqr = 0;
            double sumXY = 0;
            double sumXCubedPlusXYSqr = 0;
            double sumYCubedPlusYXSqr = 0;
            double sumXSqrPlusYSqr = 0;

            double num = allPoints.Length;
            foreach (PointF singlePointF in allPoints)
            {
                float x = singlePointF.X;
                float y = singlePointF.Y;
                sumX += x;
                sumY += y;
                sumXSqr += x * x;
                sumYSqr += y * y;
                sumXY += x * y;
                float sumCur = x * x + y * y;
                sumXCubedPlusXYSqr += x * sumCur;
                sumYCubedPlusYXSqr += y * sumCur;
                sumXSqrPlusYSqr += sumCur;
            }

            // Normal equations of that fit, stored row by row as the symmetric 3x3 matrix, with
            // the right-hand side [Σx(x²+y²), Σy(x²+y²), Σ(x²+y²)].
            double[] matrix1 = { sumXSqr,  sumXY,  sumX, sumXY,  sumYSqr,  sumY, sumX,   sumY,  num };
            double[] matrix2 = { sumXCubedPlusXYSqr, sumYCubedPlusYXSqr, sumXSqrPlusYSqr };

            Mat m1 = new Mat(3, 3, Emgu.CV.CvEnum.DepthType.Cv64F, 1); m1.SetTo(matrix1);
            Mat m2 = new Mat(3, 1, Emgu.CV.CvEnum.DepthType.Cv64F, 1); m2.SetTo(matrix2);

            Mat inv = new Mat(3, 3, Emgu.CV.CvEnum.DepthType.Cv64F, 1);

            // The eigen-decomposition method suits the symmetric normal matrix.
            CvInvoke.Invert(m1, inv, DecompMethod.Eig);

            Mat matrix = new Mat(3, 1, Emgu.CV.CvEnum.DepthType.Cv64F, 1);

            CvInvoke.Gemm(inv, m2, 1, new Mat(), 0, matrix);

            float sol1 = (float)BitConverter.ToDouble(matrix.GetData(0, 0), 0);
            float sol2 = (float)BitConverter.ToDouble(matrix.GetData(1, 0), 0);
            float sol3 = (float)BitConverter.ToDouble(matrix.GetData(2, 0), 0);

            // For points (1,0), (0,1), (-1,0) and (0,-1), the system is diag(2,2,4)·[a,b,c] =
            // [0,0,4]. That gives a=b=0 and c=1, so the center is (0,0) and the radius is √4/2 =
            // 1.
            circle = new CircleF()
            {
                Center = new PointF(sol1 / 2, sol2 / 2),
                Radius = (float)Math.Sqrt((4 * sol3 + sol1 * sol1 + sol2 * sol2)) / 2,
            };
        }

        /// <summary>
        /// Gets the random indices.
        /// </summary>
        /// <param name="rand">The rand.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="indexCount">The index count.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="except">The except.</param>
        /// <returns></returns>
        private static int[] _getRandomIndices(Random rand, int maxValue, int indexCount, int minValue = 0, int[] except = null)
        {
            // Draws indexCount distinct values in [minValue, maxValue) by redrawing duplicates.
            // indexCount must not exceed the size of that range, or the loop never ends; FitCircle
            // caps it at the point count.
            int[] indeces = new int[indexCount];
            except = except != null ? except : new int[] { };

            bool canContinue = false;
            for (int i = 0; i < indexCount; i++)
            {
                canContinue = false;
                int val = rand.Next(minValue, maxValue);
                if (!except.Contains(val))
                {
                    indeces[i] = val;
                    for (int j = 0; j < i; j++)
                        if (indeces[i] == indeces[j]) canContinue = true;
                }

                if (canContinue)
                {
                    // Stepping i back makes the next pass redraw the same slot.
                    i--;
                    continue;
                }
            }

            return indeces;
        }

        /// <summary>
        /// Gets the array items.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array">The array.</param>
        /// <param name="indices">The indices.</param>
        /// <returns></returns>
        private static T[] _getArrayItems<T>(T[] array, int[] indices)
        {
            // When the indices are at least as many as the items, the same array instance is
            // returned and the index values are ignored.
            if (indices.Length >= array.Length)
                return array;
            var newArray = new T[indices.Length];
            int count = 0;
            foreach (var index in indices)
            {
                newArray[count] = array[index];
                count++;
            }

            return newArray;
        }
    }
}
