/*
 * A string value; the generic variant adds an untyped CurrentValue.
 */
namespace Matrix.Shared.Interfaces
{    public interface IDynamicValue
    {
        string Value { get; set; }
    }

    public interface IDynamicValue<T> : IDynamicValue
    {
        object CurrentValue { get; set; }
    }
}
