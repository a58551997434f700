/*
 * Nine anchor points in reading order, followed by None with value 9.
 */
namespace Matrix.Shared.Enums
{
    public enum GridPosition
    {
        TopLeft,
        TopCenter,
        TopRight,

        Left,
        Center,
        Right,

        BottomLeft,
        BottomCenter,
        BottomRight,
        None
    }
}
