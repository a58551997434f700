using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Emgu.CV;
using Emgu.CV.Util;
using Emgu.CV.Cvb;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;


namespace GlintPulilAnalyzerLib
{
    /// <summary>
    /// Ray-casting pupil search on the frame held in ActualFrameInfo.FramePointer. The pixel index
    /// y*width+x assumes a single 8-bit channel with no row padding.
    /// </summary>
    internal static class PupilFinder
    {
        /// <summary>
        /// Intensità dell'ultimo seed controllato
        /// </summary>
        private static byte seedValue;

        /// <summary>
        /// Only one degree of parallelism is allowed. The static seedValue field is written on
        /// every search, so running in parallel would share it.
        /// </summary>
        private static ParallelOptions parallelOptions = new ParallelOptions() { MaxDegreeOfParallelism = 1 };

        /// <summary>
        /// Livello minimo di luminosità usato nel ray search dark
        /// </summary>
        private const double MRayMinBrightnessLevel = 20;
        /// <summary>
        /// Distanza minima dei punti del contorno dai glint
        /// </summary>
        private const double minDistanceFromGlint = 5;
        /// <summary>
        /// Moltiplicatore della distanza tra i glint per la lunghezza del raggio dark
        /// </summary>
        private const int maxKGlintDistToDarkRayLength = 15;

        #region Algorithm 64 the definitive
        /// <summary>
        /// E' la versione DEFINITIVA dell'algoritmo PupilFind64, in questa versione il tracciamento avviene 
        /// utilizzando la tecnica bright o dark in base alla configurazione data dal parallelogramma
        /// </summary>
        /// <param name="seed">Punto da cui parte il contorno</param>
        /// <param name="image">Immagine su cui effettuare il tracciamento</param>
        /// <param name="glint1Rect">Il contorno del primo Glint </param>
        /// <param name="glint2Rect">Il contorno del secondo Glint</param>
        /// <param name="min">Indica l'intensità della pupilla</param>
        /// <param name="max">Indica l'intensità dei due glint</param>
        /// <param name="rawPoints">Parte dei punti che costituisce il contorno della pupilla</param>
        /// <param name="raysNumber">Il numero dei punti totali da cui parte il tray di ricerca</param>
        /// <returns>Ritorna il contorno della pupilla isolata o null se non la trova</returns>
        public static unsafe MyCvBlob FindPupilDark(
            Point[] seed,
            Mat image,
            MyCvBlob glint1Rect,
            MyCvBlob glint2Rect,
            double[] min,
            double[] max,
            out PointF[] rawPoints,
            int raysNumber = 18 //* ATTENZIONE: deve essere multiplo di 6 *//
            )
        {
            MyCvBlob pupil = null;

            rawPoints = new PointF[0];
            Rectangle frameRect = new Rectangle(new Point(0, 0), image.Size);
            // Both glints have to overlap the frame, otherwise no pupil is searched for and null
            // is returned.
            if (!(frameRect.IntersectsWith(glint1Rect.BoundingBox) && frameRect.IntersectsWith(glint2Rect.BoundingBox)))
                return pupil;
            
            // punto medio tra i due glint
            Point PupilMiddleApprox = Point.Round(Utils.GetMeanPoint(glint1Rect.Centroid, glint2Rect.Centroid));

            // memorizza i punti dei raggi
            PointF[] endPoints = new PointF[raysNumber * seed.Length];
            // memorizza le reali distanze dalla nuova seed, servono a trovare i punti migliori
            // piu' avanti
            double[] radius = new double[raysNumber * seed.Length];
            // memorizza gli angoli di partenza dei raggi, attuale serve solo per debug
            double[] angles = new double[raysNumber * seed.Length];
            double elabGoodness = 0, elbisFit = 0;
            VectorOfPointF vectorPupil = new VectorOfPointF();
            int actRayNumb = 0;
            // Every seed casts rays 0..raysNumber-1, and each ray stores its result at
            // j*raysNumber+i.
            int startAt = 0, endAt = raysNumber;
            for (int j = 0; j < seed.Length; j++)
            {
                //Se non sono vuoti i semi, esegui tray search
                bool applySeedChange = !seed[j].IsEmpty;
                // Modifica del punto seed dell'algoritmo
                if (j > 0 && applySeedChange)
                {
                    // soglia gia' datta per isolare il primo punto (discorso algoritmo)
                    byte seedThreshold = 200;
                    // Seeds after the first are tested and may be moved before any rays are cast
                    // from them.
                    double distGlint1AndSeed;
                    double distGlint2AndSeed;
                    lock (glint1Rect)
                    {
                        lock (glint2Rect)
                        {
                            distGlint1AndSeed = Utils.Distance(seed[j], glint1Rect.Centroid);
                            distGlint2AndSeed = Utils.Distance(seed[j], glint2Rect.Centroid);
                            bool seedIsCloseToGlint1 = false;
                            bool seedIsCloseToGlint2 = false;

                            double PointPolygonTest1 = CvInvoke.PointPolygonTest(glint1Rect.Contour, seed[j], true);
                            double PointPolygonTest2 = CvInvoke.PointPolygonTest(glint2Rect.Contour, seed[j], true);

                            // Only the nearer glint is tested. PointPolygonTest is negative
                            // outside the contour, so -3 counts points up to 3 pixels outside a
                            // glint as close to it.
                            seedIsCloseToGlint1 = (distGlint1AndSeed <= distGlint2AndSeed) ? PointPolygonTest1 >= minDistForInsideGlint : false;
                            seedIsCloseToGlint2 = (distGlint2AndSeed <= distGlint1AndSeed) ? PointPolygonTest2 >= minDistForInsideGlint : false;

                            // modifica del seed solo se il punto in sè è un punto molto chiaro e non vicino ai glint
                            seedValue = ActualFrameInfo.FramePointer[(seed[j].Y * image.Width) + seed[j].X];
                            // A seed at or above 200, or close to a glint, is replaced. The pixel
                            // is read without any bounds check, so the seed has to lie inside the
                            // frame.
                            applySeedChange = (seedValue < seedThreshold) && !seedIsCloseToGlint1 && !seedIsCloseToGlint2;
                            // se non verifica le condizioni si cerca un altro seed nello spazio calcolato dai raggi
                            // precedenti (nello spazio delle idee)
                            if (!applySeedChange)
                            {
                                //cerco il punto sulla pupilla precedente piu' in basso
                                PointF newSeed = endPoints
                                    .Skip((j - 1) * raysNumber)
                                    .Take(raysNumber)
                                    .OrderByDescending(p => p.Y)
                                    .ToArray()
                                    [0];

                                // controllo la sua vicinanza ai due glint separatamente
                                bool isClosedToGlint1onX = newSeed.X <= glint1Rect.Centroid.X;
                                // Near the glints is judged on X alone: left of glint 1 or right
                                // of glint 2, which assumes glint 1 is on the left.
                                bool isClosedToGlint2onX = newSeed.X >= glint2Rect.Centroid.X;
                                bool isClosed = !isClosedToGlint1onX && !isClosedToGlint2onX;
                                // se non è vicino modifico con gli offset
                                if (isClosed)
                                {
                                    // la x è modificata in base alla direzione tra i due punti, cosi si evitano punti vicini ai glints
                                    // la y viene spostata di 1 pixel indietro
                                    int diff = Math.Sign(PupilMiddleApprox.X - newSeed.X);
                                    
                                    // The new seed moves 2 pixels in X toward the midpoint of the
                                    // glints and 1 pixel up. For example (40.6,55.2) with the
                                    // midpoint at X 50 becomes (43,54).
                                    seed[j] = Point.Add(Point.Round(newSeed), new Size(diff * 2, -1));
                                }// altrimenti se è troppo vicino ad un glint uso quella come prossimo seed
                                else if (isClosedToGlint1onX)
                                {
                                    // Lands just below and to the left of glint 1's box, so it is
                                    // off the reflection.
                                    seed[j] = new Point(glint1Rect.BoundingBox.Left - 2, glint1Rect.BoundingBox.Bottom + 1);
                                }
                                else if (isClosedToGlint2onX)
                                {
                                    seed[j] = new Point(glint2Rect.BoundingBox.Right + 2, glint2Rect.BoundingBox.Bottom + 1);
                                }
                                
                                // !!! ricontrollo i punti anche se sembra stupido ma cosi sistemo alcuni errori
                                distGlint1AndSeed = Utils.Distance(seed[j], glint1Rect.Centroid);
                                // The moved seed goes through the same test again. If it still
                                // fails, no rays are cast from it.
                                distGlint2AndSeed = Utils.Distance(seed[j], glint2Rect.Centroid);

                                PointPolygonTest1 = CvInvoke.PointPolygonTest(glint1Rect.Contour, seed[j], true);
                                PointPolygonTest2 = CvInvoke.PointPolygonTest(glint2Rect.Contour, seed[j], true);

                                seedIsCloseToGlint1 = (distGlint1AndSeed <= distGlint2AndSeed) ? PointPolygonTest1 >= minDistForInsideGlint : false;
                                seedIsCloseToGlint2 = (distGlint2AndSeed <= distGlint1AndSeed) ? PointPolygonTest2 >= minDistForInsideGlint : false;

                                // modifica del seed solo se il punto in sè è un punto molto chiaro e non vicino ai glint
                                seedValue = frameRect.Contains(seed[j]) ? ActualFrameInfo.FramePointer[(seed[j].Y * image.Width) + seed[j].X] : byte.MaxValue;
                                applySeedChange = (seedValue < seedThreshold) && !seedIsCloseToGlint1 && !seedIsCloseToGlint2;
                            }
                        }
                    }
                }
                // A seed that was not moved keeps its original flag, so an empty seed casts no
                // rays.
                if (applySeedChange)
                {
                    // memorizza i valori max e min di luminosità dell'immagine per renderla up-conversion nel tray search
                    double minLocalByte = min[j];
                    // protezione valore minimo sotto alla quale tutto sarebbe come dark,
                    // controllare goodness delle pupille
                    double maxLocalByte = max[j] >= MRayMinBrightnessLevel ? max[j] : MRayMinBrightnessLevel;

                    actRayNumb = 0;
                    //Utilizzo della tecnica Ray Traying sui raggi
                    for (double i = startAt; i < endAt; i++)
                    {
                        int actValue = j * raysNumber + (int)i;
                        // The angles are evenly spaced: with 18 rays the step is 20 degrees.
                        double actualRad = 2 * Math.PI * (i / (double)raysNumber);
                        double limitMIO = 0;

                        PointF endPoint = _raySearchDark(
                            seed[j],
                            actualRad,
                            image.Size,
                            glint1Rect,
                            glint2Rect,
                            minLocalByte,
                            maxLocalByte,
                            out limitMIO
                            );
                        // memorizza la posizione relativa all'altezza massima ottenuta
                        if (!endPoint.IsEmpty)
                        {
                            radius[actValue] = limitMIO;
                            angles[actValue] = actualRad;
                            endPoints[actValue] = endPoint;
                            ++actRayNumb;
                        }
                        else
                        {
                            radius[actValue] = -1;
                            angles[actValue] = -1;
                            // Failed rays are stored as Empty and then filtered out. An end point
                            // that really lies at (0,0) would also be dropped.
                            endPoints[actValue] = PointF.Empty;
                        }
                    }
                }
            }

            // RIORDINAMENTO DEI PUNTI
            endPoints = endPoints.Where(p => !p.IsEmpty).ToArray();
            
            int numberOfRays = endPoints.Length;

            // se non trova abbastanza punti termina la ricerca
            if (endPoints.Count() < 7)
            {
                return pupil;
            }

            PointF[] pts = endPoints;
            endPoints = new PointF[0];
            rawPoints = pts;
            vectorPupil = new VectorOfPointF(pts);

            // controlla che il contorno appena isolato sia coerente con le richieste generali
            // (simile ad una forma elittica per contesto della pupilla) e (area maggiore di una costante)
            Emgu.CV.Structure.MCvPoint2D64f grav = CvInvoke.Moments(vectorPupil).GravityCenter;
            PointF pupilCenter = Utils.ToPointF(grav);
            double currentArea = CvInvoke.ContourArea(vectorPupil);

            // media delle aree dei rettangoli dei due glint
            int meanArea = ((glint1Rect.BoundingBox.Width * glint1Rect.BoundingBox.Height) + (glint2Rect.BoundingBox.Width * glint2Rect.BoundingBox.Height))>>1;

            // l'area minima è la media delle aree dei due glint
            double minArea = meanArea;
            // l'area massima non è limitata
            double maxArea = double.PositiveInfinity;

            if (currentArea > minArea &&
                currentArea < maxArea &&
                (elabGoodness = CvInvoke.MatchShapes(vectorPupil, Utils.CircleShape, ContoursMatchType.I1, 0)) <= 0.7)
            {
                PointF Glint1 = glint1Rect.Centroid;
                PointF Glint2 = glint2Rect.Centroid;
                PointF GlintCenter = Utils.GetMeanPoint(Glint1, Glint2);
                double distanceGlints = Utils.Distance(Glint1, Glint2);

                // The centre has to lie within 4.5 glint spacings of the glint midpoint. With
                // glints 10 pixels apart, the limit is 45.
                if (Utils.Distance(pupilCenter, GlintCenter) < distanceGlints * 4.5)
                {
                    // Aggiunta degli algoritmi di raffinamento del cerchio
                    // 1 : creazione convex hull e successivo ogni punto del convexHull
                    // è rimosso se è troppo vicino ad uno dei due glint
                    pts = CvInvoke.ConvexHull(pts);

                    // Hull points within 5 pixels of either glint centre are dropped, because rays
                    // ending on a reflection distort the outline.
                    pts = pts.
                        Where(p =>
                        Utils.Distance(p, Glint1) >= minDistanceFromGlint &&
                        Utils.Distance(p, Glint2) >= minDistanceFromGlint).ToArray();

                    rawPoints = pts;
                    // ora posso procedere al riempimento dei buchi
                    // tramite algoritmo spline

                    vectorPupil = new VectorOfPointF(pts);
                    elbisFit = CvInvoke.MatchShapes(vectorPupil, Utils.CircleShape, ContoursMatchType.I1, 0);
                    float e = 0.0f;
                    bool elypseAccepted = false;
                    RotatedRect ellipse = RotatedRect.Empty;
                    // FitEllipse needs at least 5 points. The axis ratio from it, and elbisFit,
                    // are computed but never used in the decision below.
                    if (vectorPupil.Size >= 5)
                    {
                        ellipse = CvInvoke.FitEllipse(vectorPupil);
                        e = ellipse.Size.Width / ellipse.Size.Height;
                        elypseAccepted = e < 1.25 && e > 0.75;
                    }
                    if (CvInvoke.IsContourConvex(new VectorOfPointF(pts)))
                    {
                        VectorOfPointF pts2 = new VectorOfPointF();
                        CvInvoke.ApproxPolyDP(new VectorOfPointF(pts), pts2, 0.005, true);
                        pts = pts2.ToArray();
                        List<PointF> vector = new List<PointF>();
                        List<PointF> points = pts.ToList();
                        points = GlintPupilAnalyzerLibV2.CurveApproximation.ClockwiseSort(points);
                        
                        float a = 0.01f;
                        int ap = 2;
                        int an = 1;
                        int apBez = 1;
                        int anBez = 2;
                        // The loop stops before the last point, so the last point is never added
                        // to the output.
                        for (int i = 0; i < points.Count - 1; i++)
                        {
                            // calcolo degli indici precedenti e successivi dei punti del contorno
                            int apIndex = i == 0 ? points.Count - 1 : i - 1;
                            int anIndex = i == points.Count - 1 ? 0 : i + 1;

                            // variabili di verifica delle condizioni
                            bool toEnlarge1 = Utils.Distance(points[i], points[apIndex]) <= 10;
                            bool toEnlarge2 = Utils.Distance(points[i], points[anIndex]) <= 10;

                            // Verifica standard, non fa nulla, mette i punti
                            if (toEnlarge1 && toEnlarge2)
                                vector.Add(points[i]);
                            else if (toEnlarge1 && !toEnlarge2)
                            {
                                // gestione circolare degli indici
                                int ap2Index = (i - ap < 0) ? points.Count + i - ap : i - ap;
                                int ap1Index = (i - an < 0) ? points.Count + i - an : i - an;

                                int an1Index = (i + apBez > points.Count - 1) ? i + apBez - points.Count : i + apBez;
                                int an2Index = (i + anBez > points.Count - 1) ? i + anBez - points.Count : i + anBez;

                                vector.Add(points[i]);
                                // crea spline intermedia
                                PointF middleBezierPoint = GlintPupilAnalyzerLibV2.CurveApproximation.GetBezierPoint(
                                    points[an1Index],
                                    points[an2Index],
                                    points[ap2Index],
                                    points[ap1Index],
                                    a
                                    );
                                vector.Add(middleBezierPoint);
                            }
                        }
                        
                        // Riordino dei punti
                        vector = GlintPupilAnalyzerLibV2.CurveApproximation.ClockwiseSort(vector);
                        pts = vector.ToArray();
                        rawPoints = pts;

                        int _valueToClosePoints = 7;
                        // tentativo di chiusura

                        if (pts.Length > _valueToClosePoints)
                        {
                            // The search box is the bounding box of the contour before refinement,
                            // enlarged by a factor of 1.25.
                            RectangleF pupilRect = Utils.IncreaseDimension(Utils.ToRectangleF(CvInvoke.BoundingRectangle(vectorPupil)), 1.25, true);
                            CircleF cnew;
                            double err;
                            FitCircleClass.FitCircle(pts, out cnew, out err, 1, pts.Length);
                            // Every point was used for the fit, so the error is measured over all of them.
                            err = pts.Select(p => Math.Abs(Utils.Distance(cnew.Center, p) - cnew.Radius)).Where(d => d >= 1).Sum();

                            endPoints = Utils.GetPointsFInCircle(cnew, 20);
                            VectorOfPointF contourVector = new VectorOfPointF(endPoints);
                            // verifico se il centro del cerchio si trova nell'area del rettangolo
                            bool pointInArea = pupilRect
                                .Contains(Point.Round(cnew.Center));
                            // The fit is accepted only if its centre lies in that box and the fit
                            // error is under 40% of the radius. For example, with radius 20 the
                            // error must stay below 8.
                            if (pointInArea &&
                            err < cnew.Radius * 0.4
                            )
                            {
                                // The returned blob is the fitted circle sampled at 20 points,
                                // with its centre set to the circle centre.
                                return new MyCvBlob(contourVector, cnew.Center);
                            }
                        }
                    }
                }
            }

            return pupil;
        }

        /// <summary>
        /// Algoritmo di tray search per la tecnica dark, deve eseguire in una matrice a 9bit in scala di
        /// grigi. Il raggio inizia dal seed e se trova un livello di intensità simile a quello utilizzato
        /// nell'altra tecnica di ricerca vuole dire che ha raggiunto il contorno, se non lo raggiunge non
        /// viene tenuto conto del raggio per calcolarne il contorno
        /// </summary>
        /// <param name="seed">Punto di inizio raggio</param>
        /// <param name="radiant">Angolazione del raggio</param>
        /// <param name="imageSize">Dimensioni dell'immagine (solo per verifica che il raggio giri al suo interno)</param>
        /// <param name="glint1Rect">Contorno del primo glint</param>
        /// <param name="glint2Rect">Contorno del secondo glint</param>
        /// <param name="min">Intensita' della pupilla utilizzato per la upconversion dell'immagine nel raggio
        /// per ottenere un albedo utile all'identificazione del contorno</param>
        /// <param name="max">Intensita' del glint per assolvere allo stesso scopo del valore "min"</param>
        /// <param name="radius">Valore di ritorno della distanza reale in pixel dal seed. E' utile per riformulare
        /// il seed successivo con la configurazione passata</param>
        /// <returns>Il punto di inizio del prossimo raggio</returns>
        private static unsafe PointF _raySearchDark(
            Point seed,
            double radiant,
            Size imageSize,
            MyCvBlob glint1Rect,
            MyCvBlob glint2Rect,
            double min,
            double max,
            out double radius
            )
        {
            PointF actualPoint = PointF.Empty;
            Rectangle frameRectangle = new Rectangle(new Point(0, 0), imageSize);
            radius = -1;

            // Only negative coordinates are rejected here; a seed beyond the right or bottom edge
            // would read outside the frame.
            if (seed.X < 0 || seed.Y < 0)
                return actualPoint;


            byte lastValue = ActualFrameInfo.FramePointer[(seed.Y * frameRectangle.Width) + seed.X];
            PointF lastPoint = seed;

            PointF lastLocalOptimal = PointF.Empty;
            int localOptimalCount = 0;

            // Calcola la distanza tra i due glint per limitare la distanza del raggio
            int dist = (int)Utils.Distance(glint1Rect.Centroid, glint2Rect.Centroid);

            // Limita la distanza massima in base alla distanza dei due glint
            int maxRayLength = dist * maxKGlintDistToDarkRayLength;

            // inizio del raggio con le configurazioni apprese
            for (int j = 1; j < maxRayLength; j++)
            {
                int upValue = j;
                PointF polarPoint = new PointF(
                    seed.X + (float)(Math.Cos(radiant) * upValue),
                    seed.Y + (float)(Math.Sin(radiant) * upValue)
                    );
                Point actualPointOfRay = Point.Round(polarPoint);
                if (frameRectangle.Contains(actualPointOfRay) && maxDistanceAfterGlint >= 0)
                {
                    byte actualValue = ActualFrameInfo.FramePointer[(actualPointOfRay.Y * frameRectangle.Width) + actualPointOfRay.X];
                    // Calcolo planare centro pupilla
                    double dist1 = Utils.Distance(actualPointOfRay, glint1Rect.Centroid);
                    double dist2 = Utils.Distance(actualPointOfRay, glint2Rect.Centroid);
                    bool onGlint1 = (dist1 <= dist2) ?
                        CvInvoke.PointPolygonTest(glint1Rect.Contour, polarPoint, true) >= 0 : false;
                    bool onGlint2 = (dist2 <= dist1) ?
                        CvInvoke.PointPolygonTest(glint2Rect.Contour, polarPoint, true) >= 0 : false;

                    // The ray stops on entering a glint contour, unless the pixel is 0.
                    if ((!onGlint1 && !onGlint2) || actualValue == 0)
                    {
                        // fa il ray search sfruttando le variabili max e min uilizzate per la up-conversion in realtà
                        // queste vaiabili lavorano nell'immagine ribaltata su se stessa quindi quelle nere
                        // sono lavorate come fossero bianche e viceversa
                        bool blackConditions = actualValue >= max * 0.9;

                        // condizioni nere
                        // cerca dove il livello di grigio locale è maggiore del valore massimo appreso percentuale
                        if (blackConditions)
                        {
                            // ho creato il valore minUp per fare il tray search al contrario
                            if (localOptimalCount == minUp)
                            {
                                if (j > 2)
                                {
                                    PointF polarPointPlus1 = new PointF(
                                        seed.X + (float)(Math.Cos(radiant) * (j + 1)),
                                        seed.Y + (float)(Math.Sin(radiant) * (j + 1))
                                        );

                                    radius = j;
                                    // If the pixel is more than 1.5 times the previous one, the
                                    // current point is taken as the edge; otherwise the previous
                                    // point is kept. A previous value of 0 makes the ratio
                                    // infinite.
                                    actualPoint =
                                        (float)actualValue / (float)lastValue > 1.5 ? //controllo sulla variazione percentuale
                                        polarPoint : lastPoint;
                                }

                                break;
                            }
                            // guarda in base alla non monotonia ma più alta
                            lastLocalOptimal = polarPoint;
                            localOptimalCount++;
                        }

                        lastValue = actualValue;
                        lastPoint = polarPoint;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            return actualPoint;
        }
        #endregion

        #region Bright

        /// <summary>
        /// Funzione che effettua il tracciamento della pupilla avendo il parallelogramma in bright
        /// </summary>
        /// <param name="seed">E' il punto di partenza dei raggi</param>
        /// <param name="image">L'immagine su cui effettuare la ricerca della pupilla</param>
        /// <param name="glintRect">Il glint di riferimento per la ricerca</param>
        /// <param name="min">Il valore minimo dell'immagine</param>
        /// <param name="max">Il valore massimo dell'immagine</param>
        /// <param name="rawPoints">Tutti i punti del ray search della pupilla</param>
        /// <param name="pupilGoodness">Variabile "goodness" : Variabile che indica la bontà nel cerchio </param>
        /// <param name="raysNumber">Numero totale di raggi per effettuare la ricerca.
        /// ATTENZIONE: multiplo di 6</param>
        /// <returns></returns>
        public static MyCvBlob FindPupilBright(
            Point seed,
            Mat image,
            MyCvBlob glintRect,
            double min,
            double max,
            out PointF[] rawPoints,
            out double pupilGoodness,
            int raysNumber = 18 //* ATTENZIONE: deve essere multiplo di 6 *//
            )
        {
            MyCvBlob pupil = null;

            rawPoints = new PointF[0];
            pupilGoodness = -1;

            // memorizza i punti dei raggi
            PointF[] endPoints = new PointF[raysNumber];
            // memorizza le reali distanze dalla nuova seed, servono a trovare i punti migliori
            // piu' avanti
            double[] actualRaysDistance = new double[raysNumber];
            // memorizza gli angoli di partenza dei raggi, attuale serve solo per debug
            double[] angles = new double[raysNumber];
            double goodness = 0;

            // memorizza le informazioni di riferimento su di un'array arrangiato in modo
            // che le richieste siano il piu' veloci possibile
            byte[] imageData = image.GetData();
            for (double i = 0; i < raysNumber; i++)
            {
                int iIndex = (int)i;
                double actualRad = 2 * Math.PI * (i / (double)raysNumber);
                double actualRaysDist = 0;


                PointF endPoint = _raySearchBRIGHT(
                    seed,
                    actualRad,
                    imageData,
                    image.Size,
                    glintRect,
                    min,
                    max,
                    out actualRaysDist
                    );
                // memorizza la posizione relativa alla distanza massima ottenuta
                if (!endPoint.IsEmpty)
                {
                    actualRaysDistance[iIndex] = actualRaysDist;
                    angles[iIndex] = actualRad;
                    endPoints[iIndex] = endPoint;
                }
                else
                {
                    actualRaysDistance[iIndex] = -1;
                    angles[iIndex] = -1;
                    endPoints[iIndex] = PointF.Empty;
                }
            }
            
            // The array length is fixed at raysNumber, so this is true only for 0 rays.
            if (endPoints.Length == 0)
                return pupil;

            // Cleaning dei raggi non conformi
            endPoints = endPoints.Where(p => !p.IsEmpty).ToArray();
            // The distance and angle arrays are filtered separately and can fall out of step with
            // the points; ray 0 has angle 0 and stays in the array.
            actualRaysDistance = actualRaysDistance.Where(d => d != -1).ToArray();
            angles = angles.Where(t => t != -1).ToArray();

            // ora posso procedere al riempimento dei buchi
            // tramite algoritmo spline
            int numberOfRays = endPoints.Length;
            endPoints = endPoints.Where(p => !p.IsEmpty).ToArray();

            if (endPoints.Count() < 7)
            {
                return pupil;
            }

            //Algoritmo buchi
            //la priorità la dà all'algoritmo circolare con un certo grado di accuratezza

            PointF[] pts = endPoints;
            endPoints = new PointF[0];
            VectorOfPointF vectorPupil = new VectorOfPointF(pts);
            double currentArea = CvInvoke.ContourArea(vectorPupil);
            double minArea = glintRect.Area;

            rawPoints = pts;

            // The area has to be between 20 and 150 times the glint area. For a glint of 10 px
            // this means 200 to 1500.
            double minConandOpenError = DEFINITIVE ? minArea * 20 : 10;
            double maxConandOpenError = DEFINITIVE ? minArea * 150 : double.MaxValue;

            if (currentArea > minConandOpenError &&
                currentArea < maxConandOpenError)
            {
                pupilGoodness =
                goodness = CvInvoke.MatchShapes(Utils.CircleShape, vectorPupil, ContoursMatchType.I3);
                                
                VectorOfPointF approx = new VectorOfPointF();
                if (DEFINITIVE)
                    CvInvoke.ApproxPolyDP(vectorPupil, approx, 0.005, true);
                else
                    approx = vectorPupil;

                if ((!DEFINITIVE &&
                    (goodness = CvInvoke.MatchShapes(approx, Utils.CircleShape, ContoursMatchType.I1)) <= 0.5)
                    ||
                    (DEFINITIVE &&
                    (goodness = CvInvoke.MatchShapes(Utils.CircleShape, approx, ContoursMatchType.I3)) <= 0.2)
                    )
                {
                    // in realtà è circle fit
                    CircleF cnnew = new CircleF();
                    // The returned blob is the fitted circle sampled at raysNumber points, not the
                    // raw ray points.
                    FitCircleClass.FindFitCircleF(pts, out cnnew);
                    endPoints = Utils.GetPointsFInCircle(cnnew, raysNumber);
                    rawPoints = endPoints;
                    var pupil1 = new VectorOfPointF(endPoints);
                    pupil = new MyCvBlob(pupil1);
                }
            }

            return pupil;
        }

        /// <summary>
        /// Funzione che effettua il raggio utilizzato in FindPupilBright per ottenere il tracciamento della pupilla
        /// </summary>
        /// <param name="seed">Punto di partenza</param>
        /// <param name="radiant">Angolazione del raggio eseguito</param>
        /// <param name="imageData">Dati dell'immagine di riferimento</param>
        /// <param name="imageSize">Dimensioni dell'immagine</param>
        /// <param name="glintRect">Glint di riferimento sul quale basarsi per la riconoscenza del contorno della pupilla con l'algoritmo bright</param>
        /// <param name="min">Valore minimo dell'immagine</param>
        /// <param name="max">Valore massimo dell'immagine</param>
        /// <param name="radius">Ritorno del raggio impiegato per il seed successivo</param>
        /// <returns></returns>
        private static unsafe PointF _raySearchBRIGHT(
            Point seed,
            double radiant,
            byte[] imageData,
            Size imageSize,
            MyCvBlob glintRect,
            double min,
            double max,
            out double radius)
        {
            PointF actualPoint = PointF.Empty;
            Rectangle frameRectangle = new Rectangle(new Point(0, 0), imageSize);

            radius = -1;
            // In bright mode the pupil is the lit region; a ray ends where pixels fall below 75%
            // of max.
            double cutValue = max * 0.75;
            var ddd = ActualFrameInfo.FramePointer[(seed.Y * frameRectangle.Width) + seed.X];
            byte lastValue = ddd;
            Point lastPoint = seed;
            byte actualValue = 0;
            Point localOptionalPoint = new Point();
            int localOptionalCount = 0;
            int distToGlintLimit = 2;
            int dist = glintRect.BoundingBox.Width << 3;
            // A width times 8 of at most 100 falls back to 70 steps. For example, a width of 10
            // gives 80, which becomes 70, while a width of 15 gives 120, which is kept.
            dist = dist > maxRayLengthDark ? dist : maxRayLengthBright;

            // inizio del raggio con le configurazioni apprese
            for (int i = 1; i < dist; i++)
            {
                int upValue = i;
                Point actualPointOfRay = new Point(
                    seed.X + (int)(Math.Cos(radiant) * upValue),
                    seed.Y + (int)(Math.Sin(radiant) * upValue)
                    );
                // distanza del punto dal glint di riferimento tramite la funzione PointPolygonTest
                double pointDistanceFromGlint = CvInvoke.PointPolygonTest(glintRect.Contour, actualPointOfRay, true);
                // Like the dark search, the ray stops within 3 pixels of the glint contour, and on
                // leaving the frame.
                if (frameRectangle.Contains(actualPointOfRay) && pointDistanceFromGlint < minDistForInsideGlint)
                {
                    var dddd = ActualFrameInfo.FramePointer[(actualPointOfRay.Y * frameRectangle.Width) + actualPointOfRay.X];
                    actualValue = dddd;

                    // trova il primo punto che ha superato la variabile cutValue
                    if (actualValue < cutValue && i > 2)
                    {
                        // cerca un punto non rumoroso (o troppa variazione di colore)
                        // collegato a tutti gli altri
                        if (localOptionalCount == distToGlintLimit)
                        {
                            radius = i;
                            // The edge is the first dark pixel of the run, not the second.
                            actualPoint = distToGlintLimit > 0 ? localOptionalPoint : actualPointOfRay;
                            break;
                        }
                        localOptionalPoint = actualPointOfRay;
                        localOptionalCount++;
                    }
                    else
                    {
                        // il valore maggiore del cutValue (sufficientemente chiaro)
                        // azzero il counter del check point
                        localOptionalCount = 0;
                    }
                    lastValue = actualValue;
                    lastPoint = actualPointOfRay;
                }
                else
                {
                    break;
                }
            }

            return actualPoint;
        }
        #endregion

        private static int maxRayLengthDark = 100;
        private static int maxRayLengthBright = 70;
        private static double minDistForInsideGlint = -3;
        private static int minUp = 1;
        private static int maxDistanceAfterGlint = 20;
        private static bool DEFINITIVE = true;
    }
}
