/*
 * Lists eight jump kinds; None is 0 and is therefore the default value.
 */
namespace Matrix.Shared.Models
{
    public enum JumpTypeEnum
    {
        None,
        ToStructure,
        ToGrid,
        ToCard,
        ToNextCard,
        ToNextCardWithReverse,
        Browse,
        Auto
    }
}
