/*
 * Wraps a Windows MediaPlayer behind IMediaPlayer, keeping a simple state value and raising events
 * when playback starts and ends. EnsureMediaPlayerAsync (or PlayAsync) must run first: until the
 * player exists, the source setters and Play, Pause and SeekToBeginningAndPlay return quietly. The
 * three source setters load from a URL, a file path or a stream. Empty input clears the source,
 * while a new source sets Stopped unless playback is already Playing. The session callback and the
 * media-ended handler then move the state on, and most failures are written to debug output
 * instead of thrown.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;

namespace Matrix.UWP
{
    public class UWPMediaPlayer : IMediaPlayer
    {
        public event EventHandler<EventArgs> PlaybackStarted;

        public event EventHandler<EventArgs> PlaybackEnded;

        /// <summary>
        /// The state is written from several places: ensuring the player, the source setters, the
        /// session callback and the media-ended handler.
        /// </summary>
        public MediaPlayerStates CurrentMediaPlayerState { get; private set; }

        private MediaPlayer _mediaPlayer { get; set; }

        /// <summary>
        /// Creation runs on a thread-pool thread; awaiting the returned task means the player
        /// exists afterwards unless its construction threw.
        /// </summary>
        public Task EnsureMediaPlayerAsync() => Task.Run(() => InternalEnsureMediaPlayerStartedAsync());

        private void InternalEnsureMediaPlayerStartedAsync()
        {
            try
            {
                // The player is built and subscribed to only once; later calls just set Ready
                // again, even if a source is already loaded.
                if (_mediaPlayer is null)
                {
                    _mediaPlayer = new MediaPlayer();

                    _mediaPlayer.PlaybackSession.PlaybackStateChanged += PlaybackSession_PlaybackStateChanged;
                }

                CurrentMediaPlayerState = MediaPlayerStates.Ready;
            }
            catch (Exception exception)
            {
                // If a player already existed, a failure keeps its previous state; Null is set
                // only when no player could be built.
                if (_mediaPlayer is null)
                {
                    CurrentMediaPlayerState = MediaPlayerStates.Null;
                }

                Debug.WriteLine($"Exceprion catched in UWPMediaPlayer.EnsureMediaPlayerAsync(): {exception}");
            }
        }

        public void SetSourceFromUrl(string url)
        {
            try
            {
                if (_mediaPlayer is null)
                {
                    return;
                }

                // Null or whitespace clears the source instead of letting the Uri constructor
                // throw.
                if (string.IsNullOrWhiteSpace(url))
                {
                    ResetSource();
                }
                else
                {
                    // A relative or malformed string makes the Uri constructor throw, which lands
                    // in the catch and clears the source.
                    var uri = new Uri(url);
                    var mediaSource = MediaSource.CreateFromUri(uri);

                    _mediaPlayer.Source = mediaSource;

                    // Swapping the source while Playing keeps Playing; otherwise a freshly loaded
                    // source counts as Stopped, ready to play.
                    if (CurrentMediaPlayerState != MediaPlayerStates.Playing)
                    {
                        CurrentMediaPlayerState = MediaPlayerStates.Stopped;
                    }
                }
            }
            catch (Exception exception)
            {
                ResetSource();
                Debug.WriteLine($"Exception caught in UWPMediaPlayer.SetSourceFromUrl(string url): {exception}");
            }
        }
        async public void SetSource(string mediaFilePath)
        {
            try
            {
                if (_mediaPlayer is null)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(mediaFilePath))
                {
                    ResetSource();
                }
                else
                {
                    // The method returns to its caller at this await, so the source is assigned
                    // only after the file lookup finishes; a Play issued straight after SetSource
                    // can run before that.
                    var storageFile = await StorageFile.GetFileFromPathAsync(mediaFilePath);
                    var mediaSource = MediaSource.CreateFromStorageFile(storageFile);

                    _mediaPlayer.Source = mediaSource;

                    if (CurrentMediaPlayerState != MediaPlayerStates.Playing)
                    {
                        CurrentMediaPlayerState = MediaPlayerStates.Stopped;
                    }
                }
            }
            catch (Exception exception)
            {
                ResetSource();
                Debug.WriteLine($"Exceprion catched in UWPMediaPlayer.SetSource(string mediaFilePath): {exception}");
            }
        }

        public void SetSourceFromStream(Stream fileStream)
        {
            try
            {
                if (_mediaPlayer is null)
                {
                    return;
                }

                if (fileStream is null)
                {
                    ResetSource();
                }
                else
                {
                    // The stream is wrapped as a random-access stream, and ".wav" is passed as the
                    // content type for every stream.
                    var mediaSource = MediaSource.CreateFromStream(fileStream.AsRandomAccessStream(), ".wav");

                    _mediaPlayer.Source = mediaSource;

                    if (CurrentMediaPlayerState != MediaPlayerStates.Playing)
                    {
                        CurrentMediaPlayerState = MediaPlayerStates.Stopped;
                    }
                }
            }
            catch (Exception exception)
            {
                ResetSource();
                Debug.WriteLine($"Exceprion catched in UWPMediaPlayer.SetSource(string mediaFilePath): {exception}");
            }
        }

        public void ResetSource()
        {
            // Ready means a player exists but has nothing loaded.
            _mediaPlayer.Source = null;

            CurrentMediaPlayerState = MediaPlayerStates.Ready;
        }

        private void PlaybackSession_PlaybackStateChanged(MediaPlaybackSession sender, object args)
        {
            if (sender is null)
            {
                return;
            }

            // Only Playing and Paused are mapped; states such as Opening or Buffering leave the
            // value unchanged, so Stopped and Ready come only from the setters and the media-ended
            // handler.
            switch (sender.PlaybackState)
            {
                case MediaPlaybackState.Playing:
                    CurrentMediaPlayerState = MediaPlayerStates.Playing;
                    break;

                case MediaPlaybackState.Paused:
                    CurrentMediaPlayerState = MediaPlayerStates.Paused;
                    break;
            }
        }

        public void Play()
        {
            try
            {
                if (_mediaPlayer is null)
                {
                    return;
                }

                _mediaPlayer.Play();

                // PlaybackStarted fires as soon as playback is requested, not when the session
                // reports Playing.
                PlaybackStarted?.Invoke(this, EventArgs.Empty);

                // Removing before adding keeps exactly one subscription, so repeated Play calls
                // raise PlaybackEnded once per ended item.
                _mediaPlayer.MediaEnded -= _mediaPlayer_MediaEnded;
                _mediaPlayer.MediaEnded += _mediaPlayer_MediaEnded;
            }
            catch (Exception exception)
            {
                Debug.WriteLine($"Exceprion catched in UWPMediaPlayer.Play(): {exception}");
            }
        }

        private void _mediaPlayer_MediaEnded(MediaPlayer sender, object args)
        {
            PlaybackEnded?.Invoke(this, EventArgs.Empty);

            // With a source still loaded the item can be replayed, so the state is Stopped;
            // without one it falls back to Ready.
            if (_mediaPlayer?.Source is not null)
            {
                CurrentMediaPlayerState = MediaPlayerStates.Stopped;
            }
            else
            {
                CurrentMediaPlayerState = MediaPlayerStates.Ready;
            }
        }

        public void Pause()
        {
            try
            {
                if (_mediaPlayer is null)
                {
                    return;
                }

                _mediaPlayer.Pause();
            }
            catch (Exception exception)
            {
                Debug.WriteLine($"Exceprion catched in UWPMediaPlayer.Pause(): {exception}");
            }
        }

        public async Task PlayAsync()
        {
            await EnsureMediaPlayerAsync();
            Play();
        }

        /// <summary>Pauses and rewinds, so the next Play starts from the beginning.</summary>
        public void Stop()
        {
            // Stop sets no state itself; the Pause call leads the session callback to report
            // Paused.
            Pause();
            if (_mediaPlayer?.Source is not null)
            {
                _mediaPlayer.PlaybackSession.Position = TimeSpan.Zero;
            }
        }

        public void SeekToBeginningAndPlay()
        {
            try
            {
                // Unlike Play, this needs a loaded source, raises no PlaybackStarted and does not
                // subscribe to MediaEnded.
                if (_mediaPlayer is null || _mediaPlayer.Source is null)
                {
                    return;
                }

                _mediaPlayer.PlaybackSession.Position = new TimeSpan(0);
                _mediaPlayer.Play();
            }
            catch (Exception exception)
            {
                Debug.WriteLine($"Exception catched in UWPMediaPlayer.SeekToBeginningAndPlay(): {exception}");
            }
        }
    }
}
