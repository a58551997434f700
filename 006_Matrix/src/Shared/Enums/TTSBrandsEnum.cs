/*
 * Text-to-speech engine choices; System is the default value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum TTSBrandsEnum
    {
        System,
        Acapela,
        CereProc,
        VoiceForPurpose,
        Piper
    }
}
