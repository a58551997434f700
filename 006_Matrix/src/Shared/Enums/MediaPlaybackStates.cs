/*
 * Four playback states; Standby is the default value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum MediaPlaybackStates
    {
        Standby,
        Play,
        Pause,
        Stop
    }
}
