/*
 * Media sizes; Original is last, with value 3.
 */
namespace Matrix.Shared.Enums
{
    public enum MediaResolution
    {
        Small,
        Medium,
        Large,
        Original
    }
}
