/*
 * Three AI model levels, numbered 0 to 2 in declaration order.
 */
namespace Matrix.Shared.Enums
{
    public enum AIModelLevel
    {
        AILevel1,
        AILevel2,
        AILevel3,
    }
}
