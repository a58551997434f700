/*
 * Three calibration target sizes, from SmallTarget (0) to Big (2).
 */
namespace Matrix.Shared.Enums
{
    public enum CalibrationTargetSize
    {
        SmallTarget,

        Normal,

        Big
    }
}
