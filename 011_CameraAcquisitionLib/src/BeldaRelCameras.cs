using System;
using System.Drawing.Imaging;

namespace CameraAcquisitionLib
{
    /// <summary>
    /// Enum generica delle videocamere utilizzabili
    /// </summary>
    public enum CameraFrameSource
    {
        /// <summary>
        /// Do3ThinkCameraManager stamps this on every frame it emits.
        /// </summary>
        DO3THINK = 0,
        JSH = 1,
        PGR = 2,
        CAMERA,
        SideCamNoIR,
        GenericLight
    }

    public enum BeldaRelCameraTYPE
    {
        NONE = 0,
        DIFFERENT = 1,
        VERSION_1 = 2,
        VERSION_2 = 3
    }

    /// <summary>
    /// Values differ from BeldaRelCameraTYPE (VERSION_1 is 1 here, 2 there), so a plain integer
    /// cast maps to the wrong version.
    /// </summary>
    public enum BeldaRelCameraTYPE_ToUse
    {
        NONE = 0,
        VERSION_1 = 1,
        VERSION_2 = 2,
    }
}
