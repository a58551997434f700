/*
 * Symbol framing options: none, text, symbol, or both.
 */
namespace Matrix.Shared.Enums
{
    public enum SymbolFramingModes
    {
        None,
        Text,
        Symbol,
        Both
    }
}
