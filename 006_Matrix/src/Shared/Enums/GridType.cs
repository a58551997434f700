/*
 * Four grid kinds; Standard is the default value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum GridType
    {
        Standard,
        ComputerControl,
        Texting,
        FullScreen
    }
}
