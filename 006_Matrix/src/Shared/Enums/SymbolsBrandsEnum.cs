/*
 * Symbol set sources; User is last, with value 3.
 */
namespace Matrix.Shared.Enums
{
    public enum SymbolsBrandsEnum
    {
        SymbolStix,
        ARASAAC,
        Metacom,
        User
    }
}
