namespace VALMETRO.NET.SDK
{
    /// <summary>
    /// Status every SDK call returns; OK is the driver's zero.
    /// </summary>
    public enum emDSCameraStatus
    {
        OK = 0,
        PARAMETER_INVALID = 1
    }

    /// <summary>
    /// Media type of the frames the camera hands out, set through CameraSetMediaType.
    /// </summary>
    public enum emDSDataType
    {
        Bayer8 = 0,
        HDSDC_DATA_RGB24 = 1
    }
}
