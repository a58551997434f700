using CameraAcquisitionLib;
using System.Linq;

namespace GlintPulilAnalyzerLib
{
    /// <summary>
    /// The static ActualFrameInfo class:
    /// - provides access (get method) to the information of the current frame being
    ///   analyzed (at the moment it begins being analyzed), but it does not provide 
    ///   a set method, because the frame latest information is setted in the
    ///   GlintPupilAnalyzer.ProcessFrame method, during the analysis of the current frame
    /// - allows also to "reset" (set a null value ) the pointer related to the current frame
    ///   being analyzed, before processing. we need that for the mechanism used to check that
    ///   the frame pointer from the P2P acquisition and the one being processed are the same 
    /// </summary>
    public class ActualFrameInfo
    {
        /// <summary>
        /// Raw pointer to the frame buffer. Nothing here ties its lifetime to FrameData or to the
        /// buffer's owner.
        /// </summary>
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
        /// Only the pointer is reset. CameraSource, FrameTechnology and FrameData keep the previous
        /// frame's values.
        /// </summary>
        public unsafe static void Clear()
        {
            _framePointer = null;
        }

        /// <summary>
        /// All state is static, so only one frame can be described at a time, with no locking
        /// between threads.
        /// </summary>
        private unsafe static byte* _framePointer = null;
        private static CameraFrameSource _cameraFrameSource = CameraFrameSource.UVC;
        private static TechnologyType _technology = TechnologyType.DARK;
        private static byte[] _frameData = null;

    }
}
