/*
 * Media player states; Null is declared last, with value 6.
 */
namespace Matrix.Shared.Enums
{
    public enum MediaPlayerStates
    {
        Closed,
        Open,
        Ready,
        Playing,
        Paused,
        Stopped,
        Null
    }
}
