/*
 * Value-type mirrors of a camera's capability data. They hold ranges for image size, RGB gain and
 * other settings, plus option lists (exposure, trigger, image size, media type, frame speed and
 * others), each list followed by two int fields. Because these are structs, a copy carries its own
 * numbers but shares the same option arrays, since arrays are references. A default instance has
 * every array null and every number zero.
 */
namespace VALMETRO.NET.SDK
{
    /// <summary>
    /// Managed form of the driver's capability block, filled by valmetroCamera.CameraGetCapability:
    /// the native 1/0 flags become bools and each native option list becomes an array.
    /// </summary>
    public struct tDSCameraCapability
    {
        public tDSSensorInfo sSensorInfo;
        public tDSImageSizeRange sImageSizeRange;
        public tRgbGainRange sRgbGainRange;
        public tSaturationRange sSaturationRange;
        public tGammaRange sGammaRange;
        public tContrastRange sContrastRange;
        public tSharpnessRange sSharpnessRange;
        public tNoiseReductionRange sNoiseReductionRange;
        /// <summary>
        /// Nothing in the struct ties the int fields that follow each array to that array's Length,
        /// so code that fills an array must set them itself.
        /// </summary>
        public tDSExpose[] pExposeDesc;
        public int iExposeDesc;
        public int iExposeDefault;
        public tDSTrigger[] pTriggerDesc;
        public int iTriggerDesc;
        public int iTriggerDefault;
        public tDSImageSize[] pImageSizeDesc;
        public int iImageSizeDec;
        public int iImageSizeDefault;
        public tDSMediaType[] pMediaTypeDesc;
        public int iMediaTypdeDesc;
        public int iMediaTypeDefault;
        public tDSResolutionMode[] pResolutionModeDesc;
        public int iResolutionModeDesc;
        public int iResolutionModeDefault;
        public tDSFrameSpeed[] pFrameSpeedDesc;
        public int iFrameSpeedDesc;
        public int iFrameSpeedDefault;
        public tDSTimeStamp[] pTimeStampDesc;
        public int iTimeStampDesc;
        public int iTimeStampDefault;
        public tDSPackLength[] pPackLenDesc;
        public int iPackLenDesc;
        public int iPackLenDefault;
        public tDSRgbMatrixType[] pRgbMatrixDesc;
        public int iRgbMaxtrixDesc;
        public int iRgbMatrixDefault;
        public bool bRomForSave;
        public tDSModeDesc[] pModeDesc;
        public int iModeDesc;
        public tDSSwitchDesc[] pSwitchDesc;
        public int iSwitchDesc;
        public tDSValueDesc[] pValueDesc;
        public int iValueDesc;
    }

    /// <summary>
    /// Minimum, maximum and default are separate fields for each dimension; nothing here checks
    /// that min &lt;= default &lt;= max.
    /// </summary>
    public struct tDSImageSizeRange
    {
        public int iHeightMax;
        public int iHeightMin;
        public int iHeightDefault;
        public int iWidthMax;
        public int iWidthMin;
        public int iWidthDefault;
        public bool bRoi;
    }

    public struct tRgbGainRange
    {
        public float fRGainMin;
        public float fRGainMax;
        public float fRGainDefault;
        public float fGGainMin;
        public float fGGainMax;
        public float fGGainDefault;
        public float fBGainMin;
        public float fBGainMax;
        public float fBGainDefault;
    }

    /// <summary>
    /// Targets and exposure times are unsigned 64-bit, while analog gain is a float. Only gain and
    /// exposure time have a step field.
    /// </summary>
    public struct tDSExpose
    {
        public int iIndex;
        public string acDescription;
        public ulong uiTargetMin;
        public ulong uiTargetMax;
        public ulong uiTargetDefault;
        public float fAnalogGainMin;
        public float fAnalogGainMax;
        public float fAnalogGainDefault;
        public float fAnalogGainStep;
        public ulong uiExposeTimeMin;
        public ulong uiExposeTimeMax;
        public ulong uiExposeTimeDefault;
        public ulong uiExposeTimeStep;
    }

    public struct tDSResolutionMode
    {
        public string acDescription;
    }
}
