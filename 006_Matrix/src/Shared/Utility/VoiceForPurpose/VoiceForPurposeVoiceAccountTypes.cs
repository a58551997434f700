/*
 * Voice account kinds; None is 0 and is therefore the default value.
 */
namespace Matrix.Shared.Utility.VoiceForPurpose
{
    public enum VoiceForPurposeVoiceAccountTypes
    {
        None,
        Trial,
        Personal,
        Donated
    }
}
