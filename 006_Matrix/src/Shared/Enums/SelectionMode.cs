/*
 * Selection mode: Single is value 0 and Multiple is value 1.
 */
namespace Matrix.Shared.Enums
{
    public enum SelectionMode
    {
        Single,
        Multiple
    }
}
