/*
 * Nine jump kinds. ToGridCopy sits at value 3, so every later value is one higher than in
 * JumpTypeEnum.
 */
namespace Matrix.Shared.Plugins.Jump
{
    public enum JumpType
    {
        None,
        ToStructure, 
        ToGrid, 
        ToGridCopy,
        ToCard,
        ToNextCard,
        ToNextCardWithReverse,
        Browse,
        Auto,
    }
}
