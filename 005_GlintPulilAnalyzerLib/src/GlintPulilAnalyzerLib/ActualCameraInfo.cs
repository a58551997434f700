using System.Linq;

namespace GlintPulilAnalyzerLib
{
    public class ActualCameraInfo
    {
        /// <summary>
        /// The lens focal length, in mm
        /// </summary>
        public static float FocalLength
        {
            get { return _focalLength; }
            set { _focalLength = value; }
        }
        /// <summary>
        /// The real width of an object, in mm, of which the width in pixels within
        /// the frame is known
        /// </summary>
        public static float RealObjectWidth
        {
            get { return _realObjectWidth; }
            set { _realObjectWidth = value; }
        }
        /// <summary>
        /// The Width in pixels of the frame
        /// </summary>
        public static float ImageResolutionWidth
        {
            get { return _imageResolutionWidth; }
            set { _imageResolutionWidth = value; }
        }
        /// <summary>
        /// The camera sensor width, in mm
        /// </summary>
        public static float SensorWidth
        {
            get { return _sensorWidth; }
            set { _sensorWidth = value; }
        }
        /// <summary>
        /// The distance, in mm, between the sensor and the lens, when the Auto
        /// Focus is used.
        /// </summary>
        public static float SensorFromLensDistance
        {
            get { return _sensorFromLensDistance; }
            set { _sensorFromLensDistance = value; }
        }

        /// <summary>
        /// returns the pupil/glint distance from the camera lens
        /// </summary>
        /// <param name="objectWidthInPixels">the distance in pixels between two objects (e.g. the pupil and the glint</param>
        /// <returns> the distance of such objects from the camera lens</returns>
        public static float GetObjectFromLensDistance(float objectWidthInPixels)
        {
            // -1 is the result whenever no distance can be computed, so callers must check for it.
            float distance = -1;
            // A pixel width of -1 is passed through as -1 without computing anything.
            if (objectWidthInPixels == -1) return distance;
            float num = FocalLength * RealObjectWidth * ImageResolutionWidth;
            float den = objectWidthInPixels * SensorWidth;
            // A zero pixel width or zero sensor width leaves the result at -1 rather than dividing
            // by zero.
            if (den != 0)
            {
                // Small pixel widths give large distances, and the result can go negative once num
                // / den falls below SensorFromLensDistance.
                distance = num / den - SensorFromLensDistance;
            }
            return distance;
        }

        /// <summary>
        /// These defaults are shared by every caller until a setter replaces them. All widths are
        /// in mm except the image width, which is in pixels.
        /// </summary>
        private static float _focalLength = 16f; //found in datasheet: Kowa B25HC 1/2" - 12.5- 25mm f/1.4
        private static float _realObjectWidth = 1f; //used for the test with the ball
        private static float _imageResolutionWidth= 1280;// IMAGE WIDTH
        private static float _sensorWidth = 4.80f; // SENSOR WIDTH IN MM
        private static float _sensorFromLensDistance = 20f; // Add 20 mm from the Lens to ball
    }
}
