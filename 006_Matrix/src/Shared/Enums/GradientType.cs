/*
 * Gradient directions; None is value 0, and Radial is last with value 5.
 */
namespace Matrix.Shared.Enums
{
    public enum GradientType
    {
        None,
        LeftToRight,
        RightToLeft,
        UpToDown,
        DownToUp,
        Radial
    }
}
