/*
 * Four click kinds; LeftClick is the default value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum ClickTypes
    {
        LeftClick,
        RightClick,
        DoubleLeftClick,
        LongLeftClick
    }
}
