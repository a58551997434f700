/*
 * Plays short embedded sound resources and arbitrates between them by priority. Keys in the
 * preloaded set get their own player and open stream, created once at construction. Any other
 * sound, or a preloaded one whose setup failed, goes through one shared player whose stream is
 * swapped on each play. A new sound is skipped only when something is playing and the current
 * priority is strictly higher; equal or higher priority interrupts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Matrix;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Xamarin.Forms;

public class MatrixSoundPlayer
{
    private IMediaPlayer _mediaPlayer;
    private Dictionary<string, string> _soundResourcePaths;
    /// <summary>
    /// Higher number wins: a Ringtone (2) that is playing blocks a Tap (1), but a Tap playing does
    /// not block a Ringtone.
    /// </summary>
    private Dictionary<string, int> _soundPriorities;
    private Stream _currentStream;
    private int _currentPriority;
    private string _currentSoundType;

    private HashSet<string> _preloadedSoundKeys;
    private Dictionary<string, IMediaPlayer> _preloadedMediaPlayers;
    private Dictionary<string, Stream> _preloadedStreams;
    /// <summary>
    /// True only after a preloaded player and its stream were set up without an exception;
    /// PlaySound and IsSoundPlaying use the shared player when the flag is false or absent.
    /// </summary>
    private Dictionary<string, bool> _preloadedSoundsReady;

    public MatrixSoundPlayer()
    {
        _mediaPlayer = DependencyService.Get<IMediaPlayer>();
        // The task is discarded, so the constructor does not wait for the shared player to be
        // ready.
        _ = _mediaPlayer.EnsureMediaPlayerAsync().ConfigureAwait(false);

        _soundResourcePaths = new Dictionary<string, string>
        {
            { "Tap", "Matrix.Resources.Sounds.tap.mp3" },
            { "CalibrationBeep", "Matrix.Resources.Sounds.calibrationBeep.wav" },
            { "Ringtone", "Matrix.Resources.Sounds.ringtone.wav" },
            { "vfp-donors-voice-a", "Matrix.Resources.Sounds.vfp-donors-voice-a.wav" },
            { "vfp-donors-voice-b-v2", "Matrix.Resources.Sounds.vfp-donors-voice-b-v2.wav" }
        };

        _soundPriorities = new Dictionary<string, int>
        {
            { "Tap", 1 },
            { "CalibrationBeep", 1 },
            { "Ringtone", 2 },
            { "vfp-donors-voice-a", 0 },
            { "vfp-donors-voice-b-v2", 0 }
        };

        _currentPriority = 0;
        _currentSoundType = null;

        _preloadedSoundKeys = new HashSet<string> { "Tap", "CalibrationBeep" };
        _preloadedMediaPlayers = new Dictionary<string, IMediaPlayer>();
        _preloadedStreams = new Dictionary<string, Stream>();
        _preloadedSoundsReady = new Dictionary<string, bool>();

        PreloadSounds();
    }

    /// <summary>
    /// Creates a new player instance for each preloaded key and keeps its stream open for the
    /// object's lifetime, so replays need no resource reload.
    /// </summary>
    private async void PreloadSounds()
    {
        foreach (var soundKey in _preloadedSoundKeys)
        {
            if (_soundResourcePaths.TryGetValue(soundKey, out var resourcePath))
            {
                try
                {
                    var player = DependencyService.Get<IMediaPlayer>(DependencyFetchTarget.NewInstance);
                    await player.EnsureMediaPlayerAsync();

                    var assembly = typeof(App).GetTypeInfo().Assembly;
                    var stream = assembly.GetManifestResourceStream(resourcePath);
                    player.SetSourceFromStream(stream);

                    _preloadedMediaPlayers[soundKey] = player;
                    _preloadedStreams[soundKey] = stream;
                    _preloadedSoundsReady[soundKey] = true;
                }
                catch (Exception)
                {
                    _preloadedSoundsReady[soundKey] = false;
                }
            }
        }
    }

    private async Task SetSoundSourceAsync(string resourcePath)
    {
        // The shared player gets a new stream on every non-preloaded play, so the previous stream
        // is disposed first.
        _currentStream?.Dispose();

        var assembly = typeof(App).GetTypeInfo().Assembly;
        _currentStream = assembly.GetManifestResourceStream(resourcePath);
        _mediaPlayer.SetSourceFromStream(_currentStream);
    }

    public async void PlaySound(string soundType)
    {
        if (!_soundResourcePaths.TryGetValue(soundType, out var resourcePath) ||
            !_soundPriorities.TryGetValue(soundType, out var newSoundPriority))
        {
            // Both lookups must succeed, so a sound needs an entry in both dictionaries.
            throw new ArgumentException("Invalid sound type or priority not set.");
        }

        // The Playing check looks at this sound's own player and the shared player, because
        // _currentPriority is shared by all players.
        if (_preloadedSoundsReady.TryGetValue(soundType, out bool isReady) && isReady)
        {
            var player = _preloadedMediaPlayers[soundType];
            if ((player.CurrentMediaPlayerState == MediaPlayerStates.Playing || _mediaPlayer.CurrentMediaPlayerState == MediaPlayerStates.Playing) && _currentPriority > newSoundPriority)
            {
                return;
            }

            _currentPriority = newSoundPriority;
            _currentSoundType = soundType;
            // Seeking to the start lets the same preloaded sound restart on each call, for example
            // on repeated taps.
            player.SeekToBeginningAndPlay();
        }
        else
        {
            // Any preloaded player that is playing counts as well, since all players share one
            // current priority.
            if ((_mediaPlayer.CurrentMediaPlayerState == MediaPlayerStates.Playing || _preloadedMediaPlayers.Values.Any(p => p.CurrentMediaPlayerState == MediaPlayerStates.Playing)) && _currentPriority > newSoundPriority)
            {
                return;
            }

            // The priority and sound type are set only after the source swap, just before playback
            // starts.
            await SetSoundSourceAsync(resourcePath);
            _currentPriority = newSoundPriority;
            _currentSoundType = soundType;
            await _mediaPlayer.PlayAsync();
        }
    }

    public void StopSound()
    {
        // Stream release and the priority and type reset happen only when the shared player was
        // playing; preloaded players are paused below but keep their streams for reuse.
        if (_mediaPlayer != null && _mediaPlayer.CurrentMediaPlayerState == MediaPlayerStates.Playing)
        {
            _mediaPlayer.Pause();
            _currentStream?.Dispose();
            _currentStream = null;
            _currentPriority = 0;
            _currentSoundType = null;
        }

        foreach (var player in _preloadedMediaPlayers.Values)
        {
            if (player.CurrentMediaPlayerState == MediaPlayerStates.Playing)
            {
                player.Pause();
            }
        }
    }

    public bool IsSoundPlaying(string soundType)
    {
        if (_preloadedSoundsReady.TryGetValue(soundType, out bool isReady) && isReady)
        {
            var player = _preloadedMediaPlayers[soundType];
            // Checking _currentSoundType as well keeps the result false when the player is playing
            // some other sound.
            return player.CurrentMediaPlayerState == MediaPlayerStates.Playing && _currentSoundType == soundType;
        }
        else
        {
            return _mediaPlayer.CurrentMediaPlayerState == MediaPlayerStates.Playing && _currentSoundType == soundType;
        }
    }
}
