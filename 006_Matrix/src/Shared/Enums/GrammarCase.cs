/*
 * Six grammatical cases; Nominative is the default value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum GrammarCase
    {
        Nominative,
        Genitive,
        Dative,
        Accusative,
        Instrumental,
        Prepositional
    }
}
