/*
 * Three eye-tracking selection animations; Cake is value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum EyeTrackingSelectionAnimationEnum
    {
        Cake,
        PointMagnification,
        PointReduction
    }
}
