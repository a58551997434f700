/*
 * Six interface languages; Italiano is the default value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum Language
    {
        Italiano,
        English,
        Français,
        Deutsch,
        Español,
        Русский
    }
}
