/*
 * Event arguments carrying one MediaPlaybackStates value, set once in the constructor and
 * read-only afterwards, for handlers reacting to playback state changes.
 */
using System;
using Matrix.Shared.Enums;

namespace Matrix.Shared.Utility.Events
{
    public class MediaPlaybackStatesEventArgs : EventArgs
    {
        public readonly MediaPlaybackStates MediaPlaybackState;

        public MediaPlaybackStatesEventArgs(MediaPlaybackStates mediaPlaybackState)
        {
            MediaPlaybackState = mediaPlaybackState;
        }
    }
}
