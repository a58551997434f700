/*
 * Six grammatical persons, three singular and then three plural.
 */
namespace Matrix.Shared.Enums
{
    public enum Persona
    {
        FirstSingular,
        SecondSingular,
        ThirdSingular,
        FirstPlural,
        SecondPlural,
        ThirdPlural
    }
}
