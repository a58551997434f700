/*
 * Declares a media player that takes its source from a URL, a file path or a stream. It plays
 * synchronously or asynchronously, pauses, stops and seeks, exposes its current state, and raises
 * events when playback starts and ends.
 */
using Matrix.Shared.Enums;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces
{
    public interface IMediaPlayer
    {
        event EventHandler<EventArgs> PlaybackStarted;

        event EventHandler<EventArgs> PlaybackEnded;

        MediaPlayerStates CurrentMediaPlayerState { get; }

        Task EnsureMediaPlayerAsync();

        void SetSourceFromUrl(string url);

        void SetSource(string mediaFilePath);

        void SetSourceFromStream(Stream sourceStream);

        void ResetSource();

        Task PlayAsync();

        void Play();

        void Pause();

        void Stop();

        void SeekToBeginningAndPlay();
    }

}
