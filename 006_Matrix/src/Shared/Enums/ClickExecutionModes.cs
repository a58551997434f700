/*
 * Click execution: Single is value 0 and Repeat is value 1.
 */
namespace Matrix.Shared.Enums
{
    public enum ClickExecutionModes
    {
        Single,
        Repeat
    }
}
