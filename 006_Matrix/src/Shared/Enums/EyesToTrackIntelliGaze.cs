/*
 * Eye calibration and tracking options for one tracker type. Each Description repeats its member
 * name exactly, so reading the attribute and calling ToString give the same text.
 */
using System.ComponentModel;

namespace Matrix.Shared.Enums
{
    public enum EyesToTrackIntelliGaze
    {
        [Description("CalibrateBothEyes")]
        CalibrateBothEyes,

        [Description("CalibrateLeftTrackBoth")]
        CalibrateLeftTrackBoth,

        [Description("CalibrateRightTrackBoth")]
        CalibrateRightTrackBoth,

        [Description("CalibrateTrackLeftOnly")]
        CalibrateTrackLeftOnly,

        [Description("CalibrateTrackRightOnly")]
        CalibrateTrackRightOnly
    }
}
