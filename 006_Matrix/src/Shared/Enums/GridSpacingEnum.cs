/*
 * Grid spacing sizes, from ExtraSmall (0) to Maxi (5).
 */
namespace Matrix.Shared.Enums
{
    public enum GridSpacingEnum
    {
        ExtraSmall,
        Small,
        Medium,
        Large,
        ExtraLarge,
        Maxi
    }
}
