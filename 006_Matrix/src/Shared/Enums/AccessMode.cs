/*
 * Access rule: Block is value 0 and Allow is value 1.
 */
namespace Matrix.Shared.Enums
{
    public enum AccessMode
    {
        Block,
        Allow
    }
}
