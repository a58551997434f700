/*
 * Holds the outcome of one calibration point for both eyes: the screen target plus a result value
 * and a resultant point per side. Each of these is nullable, so a side without a result stays
 * null.
 */
using System;
using System.Drawing;

namespace GlintPulilAnalyzerLib
{
    [Serializable]
    public class CalibrationDataResults
    {
        public Point ScreenCoordinates
        {
            get;
            set;
        }

        public double? ResultLeft
        {
            get;
            set;
        }

        public double? ResultRight
        {
            get;
            set;
        }


        public Point? ResultantPointLeft
        {
            get;
            set;
        }

        public Point? ResultantPointRight
        {
            get;
            set;
        }
    }
}
