/*
 * Holds process-wide static state for the current frame: an unmanaged byte pointer, a managed byte
 * array, the frame source and the technology type. Every caller shares these single values.
 */
using CameraAcquisitionLib;

namespace GlintPulilAnalyzerLib
{
    public class ActualFrameInfo
    {
        public unsafe static byte* FramePointer
        {
            get { return _framePointer; }
            set { _framePointer = value; }
        }


        public static CameraFrameSource CameraSource
        {
            get { return _cameraFrameSource; }
            set { _cameraFrameSource = value; }
        }

        public static TechnologyType FrameTechnology
        {
            get { return _technology; }
            set { _technology = value; }
        }


        public static byte[] FrameData
        {
            get { return _frameData; }
            set { _frameData = value; }
        }

        /// <summary>
        /// Resets only the pointer; FrameData, CameraSource and FrameTechnology keep their current
        /// values.
        /// </summary>
        public unsafe static void Clear()
        {
            _framePointer = null;

        }


        #region PRIVATE

        private unsafe static byte* _framePointer = null;
        /// <summary>
        /// Defaults apply until a setter runs: CAMERA source and DARK technology.
        /// </summary>
        private static CameraFrameSource _cameraFrameSource = CameraFrameSource.CAMERA;
        private static TechnologyType _technology = TechnologyType.DARK;

        private static byte[] _frameData = null;

        #endregion
    }
}
