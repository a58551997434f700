/*
 * Serializable container that pairs the fitted gaze model with the per-target calibration samples,
 * so both can be persisted and restored together.
 */
using System;
using System.Collections.Generic;

using Emgu.CV;
using Emgu.CV.Structure;

using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

using System.Runtime.Serialization.Formatters.Binary;

namespace GlintPupilAnalyzerLibV2
{
    [Serializable]
    internal class GazePointStatusToSaveModel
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




}
