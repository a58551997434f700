/*
 * Six target languages for AI translation, English first as value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum AILanguagesForTranslation
    {
        English,
        Italiano,
        Deutsch,
        Español,
        Русский,
        French,
    }
}
