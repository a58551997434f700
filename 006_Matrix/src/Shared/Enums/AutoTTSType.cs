/*
 * Automatic text-to-speech trigger; Deactivated is the default value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum AutoTTSType
    {
        Deactivated,

        EveryPhrase,

        EveryWord,

        EveryLetter
    }
}
