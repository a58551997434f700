/*
 * Text positions around a cell's content; Center is last, with value 4.
 */
namespace Matrix.Shared.Enums
{
    public enum TextPositionEnum
    {
        Left,
        Top,
        Right,
        Bottom,
        Center
    }
}
