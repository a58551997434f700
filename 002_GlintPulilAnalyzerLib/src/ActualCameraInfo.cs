namespace GlintPulilAnalyzerLib
{
    /// <summary>
    /// All parameters are static, so every caller shares one camera configuration and a change
    /// applies to all later estimates.
    /// </summary>
    public class ActualCameraInfo
    {
        public static float FocalLength
        {
            get { return ActualCameraInfo._focalLength; }
            set { ActualCameraInfo._focalLength = value; }
        }

        /// <summary>
        /// Width of the real object observed by the camera [mm]
        /// </summary>
        public static float RealObjectWidth
        {
            get { return _realObjectWidth; }
            set { ActualCameraInfo._realObjectWidth = value; }
        }

        /// <summary>
        /// Width of an image taken by the camera [pixels]
        /// </summary>
        public static float ImageResolutionWidth
        {
            get { return _imageResolutionWidth; }
            set { _imageResolutionWidth = value; }
        }

        /// <summary>
        /// Camera sensor (CCD / CMOS) size [mm]
        /// </summary>
        public static float SensorWidth
        {
            get { return _sensorWidth; }
            set { _sensorWidth = value; }
        }

        /// <summary>
        /// distance between sensor and lens or image plane and nodal point. [mm]
        /// </summary>
        public static float SensorFromLensDistance
        {
            get { return _sensorFromLensDistance; }
            set { _sensorFromLensDistance = value; }
        }



        /// <summary>
        /// distance between object and lens or image plane and nodal point. [mm]
        /// </summary>
        public static float GetObjectFromLensDistance(float objectWidthInPixels)
        {
            // Sentinel result returned whenever no distance can be computed.
            float objectFromLensDist = -1;

            // -1 is the "no width measured" input; it returns -1 without computing, so callers can
            // test for -1.
            if (objectWidthInPixels == -1)
                return objectFromLensDist;

            // Pinhole model: distance = f * realWidth * imageWidthPx / (widthPx * sensorWidth),
            // minus the lens-to-sensor offset. With the defaults and 100 px: 16*1*1440 = 23040,
            // 100*4.98 = 498, 23040/498 ≈ 46.27, minus 20 gives about 26.27 mm.
            float largeTriangles = ActualCameraInfo.FocalLength * ActualCameraInfo.RealObjectWidth * ActualCameraInfo.ImageResolutionWidth;
            float similarTriangles = objectWidthInPixels * ActualCameraInfo.SensorWidth;

            // A zero pixel width or zero sensor width would divide by zero; the result then stays
            // -1. Other non-positive widths are not rejected and can give negative distances.
            if (similarTriangles != 0)
                objectFromLensDist = largeTriangles / similarTriangles - ActualCameraInfo.SensorFromLensDistance;

            return objectFromLensDist;
        }


        #region PRIVATE

        /// <summary>
        /// Focal length [mm]
        /// </summary>
        private static float _focalLength = 16;

        /// <summary>
        /// Width of the real object observed by the camera [mm]
        /// </summary>
        private static float _realObjectWidth = 1;

        /// <summary>
        /// Width of an image taken by the camera [pixels]
        /// </summary>
        private static float _imageResolutionWidth = 1440;

        /// <summary>
        /// Camera sensor (CCD / CMOS) size [mm]
        /// </summary>
        private static float _sensorWidth = 4.98f;

        /// <summary>
        /// distance between sensor and lens or image plane and nodal point. [mm]
        /// </summary>
        private static float _sensorFromLensDistance = 20;

        #endregion
    }
}
