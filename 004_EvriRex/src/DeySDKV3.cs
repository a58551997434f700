/*
 * Declares the data types shared by an eye-tracking session and its callers: per-frame pupil and
 * gaze data, calibration results and ratings, a callback contract for a calibration window, and
 * option enums for eye choice and calibration targets.
 */
using StrutturaDatiEyeTracker;
using System;
using System.ComponentModel;
using System.Drawing;
namespace EvriRex
{
    public class EyeData
    {
        /// <summary>
        /// Nullable, so null stays distinct from a pupil found at (0,0).
        /// </summary>
        public PointF? LeftPupil;
        public PointF? RightPupil;
    }

    #region Other Classes
    [Serializable]
    public class CalibrationDataResults
    {
        public Point ScreenCoordinates { get; set; }
        public double ResultLeft { get; set; }
        public double ResultRight { get; set; }
        public Point ResultantPointLeft { get; set; }
        public Point ResultantPointRight { get; set; }

    }

    public struct ImagePlot
    {
        /// <summary>
        /// Readonly only fixes the reference: the struct keeps the array it was given, not a copy,
        /// and its bytes can still change.
        /// </summary>
        public readonly byte[] ImageData;
        public double ReduceRatio;
        public int Width;
        public int Height;

        /// <summary>
        /// Takes height before width, the reverse of the field order, so callers must pass
        /// arguments in this order.
        /// </summary>
        internal ImagePlot(byte[] byteImage, double reduceRatio, int height, int width)
        {
            this.ImageData = byteImage;
            this.ReduceRatio = reduceRatio;
            Height = height;
            Width = width;
        }
    }

    public class CalibrationDoneArgs
    {
        internal CalibrationDoneArgs(byte[][] calibrationData, int calibrationRating, double leftRating, double rightRating, CalibrationDataResults[] calibrationResultPoints)
        {
            CalibrationData = calibrationData;
            CalibrationRating = calibrationRating;
            LeftRating = leftRating;
            RightRating = rightRating;
            this.CalibrationResultPoints = calibrationResultPoints;
        }
        /// <summary>
        /// Jagged array with one byte array per entry.
        /// </summary>
        public byte[][] CalibrationData { get; private set; }
        public int CalibrationRating { get; private set; }
        public double LeftRating { get; private set; }
        public double RightRating { get; private set; }
        public CalibrationDataResults[] CalibrationResultPoints { get; private set; }
    }
    public class FrameAcquiredArgs
    {
        public Eye LeftEye { get; set; }
        public Eye RightEye { get; set; }
        public PointF GazePoint { get; set; }
        public ImagePlot ImagePlot { get; set; }
        public float ScreenDistance { get; set; }
    }
    public interface ICalibrationWindow
    {
        void MoveTarget(Point target);
        void TargetDone();
        void CalibrationDone();
    }

    public enum EyeToBeUsed
    {
        Both,
        Left,
        Right,
        LeftOrRight
    }
    /// <summary>
    /// Each value equals its target count, so casting Nine to int gives 9.
    /// </summary>
    public enum TargetNumber
    {
        [Description("5")]
        Five = 5,
        [Description("9")]
        Nine = 9,
        [Description("16")]
        Sixteen = 16
    }
    /// <summary>
    /// Unlike TargetNumber, the values do not match seconds: Auto is 0, Two 1, Three 2, Four 3.
    /// </summary>
    public enum TargetDuration
    {
        [Description("Auto")]
        Auto,
        [Description("2")]
        Two,
        [Description("3")]
        Three,
        [Description("4")]
        Four,
        /// <summary>
        /// Shares value 0 with Auto, so Infinite == Auto is true and the two cannot be told apart
        /// at run time.
        /// </summary>
        Infinite = Auto
    }
    #endregion Other Classes
}
