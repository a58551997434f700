/*
 * Two layout kinds; Linear is 0 and is therefore the default.
 */
namespace Matrix.View.Controls
{
    public enum LayoutType
    {
        Linear,
        Grid
    }
}
