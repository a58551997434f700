/*
 * Enumerations with fixed integer values for camera settings: saved file format, frame speed, GigE
 * access mode, light frequency, mirror axis, parameter set, pulse style, run mode and subsampling.
 */
namespace VALMETRO.NET.SDK
{
    /// <summary>
    /// Each value is a distinct single bit (1, 2, 4, 8), so formats can be OR-ed together; for
    /// example, FILE_JPG | FILE_PNG gives 9.
    /// </summary>
    public enum emDSFileType
    {
        FILE_JPG = 1,
        FILE_BMP = 2,
        FILE_RAW = 4,
        FILE_PNG = 8
    }

    public enum emDSFrameSpeed
    {
        FRAME_SPEED_NORMAL = 0,
        FRAME_SPEED_HIGH = 1,
        FRAME_SPEED_SUPER = 2
    }

    public enum emDSGigeCameraMode
    {
        EXCLUSIVE = 0,
        CONTROL_AND_GETFRAME = 1,
        GETFRAME_ONLY = 2
    }

    public enum emDSLightFrequency
    {
        LIGHT_FREQUENCY_50HZ = 0,
        LIGHT_FREQUENCY_60HZ = 1
    }

    public enum emDSMirrorDirection
    {
        MIRROR_DIRECTION_HORIZONTAL = 0,
        MIRROR_DIRECTION_VERTICAL = 1
    }

    public enum emDSParameterTeam
    {
        PARAMETER_TEAM_A = 0,
        PARAMETER_TEAM_B = 1,
        PARAMETER_TEAM_C = 2,
        PARAMETER_TEAM_D = 3,
        /// <summary>
        /// LAST (254) and DEFAULT (255) sit apart from the numbered sets 0 to 3.
        /// </summary>
        PARAMETER_TEAM_LAST = 0xFE,
        PARAMETER_TEAM_DEFAULT = 0xFF
    }

    public enum emDSPulseStyle
    {
        PULSE_LEVEL_HIGH = 0,
        PULSE_LEVEL_LOW = 1,
        PULSE_EDGE_RISE = 2,
        PULSE_EDGE_DOWN = 3
    }

    public enum emDSRunMode
    {
        RUNMODE_PLAY = 0,
        RUNMODE_PAUSE = 1,
        RUNMODE_STOP = 2
    }

    public enum emDSSubsampleMode
    {
        SUBSAMPLE_MODE_BIN = 0,
        SUBSAMPLE_MODE_SKIP = 1
    }
}
