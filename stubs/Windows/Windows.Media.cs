// Stand-in for the UWP host API (Windows.Media.*): a media player that plays a source for its length (no audio device here), the
// stream source, capture as a device that is absent, and speech synthesis handed on to Debian's espeak-ng (real WAV audio).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.Media.Playback
{
    public enum MediaPlaybackState { None, Opening, Buffering, Playing, Paused }

    public sealed class MediaPlaybackSession
    {
        public MediaPlaybackState PlaybackState { get; internal set; }
        public TimeSpan Position { get; set; }
        public TimeSpan NaturalDuration { get; internal set; }
        public event TypedEventHandler<MediaPlaybackSession, object> PlaybackStateChanged;
        public event TypedEventHandler<MediaPlaybackSession, object> PositionChanged;

        internal void SetState(MediaPlaybackState state)
        {
            PlaybackState = state;
            PlaybackStateChanged?.Invoke(this, null);
        }

        internal void Advance(TimeSpan position)
        {
            Position = position;
            PositionChanged?.Invoke(this, null);
        }
    }

    public sealed class MediaPlaybackItem
    {
        public MediaPlaybackItem(MediaSource source) { Source = source; }
        public MediaSource Source { get; }
        public MediaPlaybackTimedMetadataTrackList TimedMetadataTracks { get; } = new MediaPlaybackTimedMetadataTrackList();
    }

    public sealed class MediaPlaybackTimedMetadataTrackList : List<TimedMetadataTrack>
    {
        public void SetPresentationMode(uint index, TimedMetadataTrackPresentationMode value) => this[(int)index].PresentationMode = value;
    }

    public enum TimedMetadataTrackPresentationMode { Disabled, Hidden, ApplicationPresented, PlatformPresented }

    /// <summary>
    /// Plays its source for the source's length: a WAV source for the time its samples take, anything else at once;
    /// then raises MediaEnded. A source that cannot be read raises MediaFailed.
    /// </summary>
    public sealed class MediaPlayer : IDisposable
    {
        object source;
        int playing;

        public object Source
        {
            get => source;
            set
            {
                Pause();
                source = value;
                PlaybackSession.Position = TimeSpan.Zero;
                SourceChanged?.Invoke(this, null);
            }
        }
        public bool AutoPlay { get; set; }
        /// <summary>
        /// IsLoopingEnabled, Volume and IsMuted are stored but never read: playback ends after one
        /// pass and makes no sound, unlike UWP, which loops and applies the volume.
        /// </summary>
        public bool IsLoopingEnabled { get; set; }
        public double Volume { get; set; } = 1;
        public bool IsMuted { get; set; }
        public MediaPlaybackSession PlaybackSession { get; } = new MediaPlaybackSession();

        public event TypedEventHandler<MediaPlayer, object> MediaEnded;
        public event TypedEventHandler<MediaPlayer, MediaPlayerFailedEventArgs> MediaFailed;
        public event TypedEventHandler<MediaPlayer, object> MediaOpened;
        public event TypedEventHandler<MediaPlayer, object> SourceChanged;

        public void SetMediaSource(IMediaPlaybackSource source)
        {
            Source = source;
            if (AutoPlay) Play();
        }

        public void Play()
        {
            // A MediaStreamSource is neither an item nor a MediaSource here, so it plays for zero
            // time and ends at once, and its SampleRequested is never raised, though UWP's player
            // keeps requesting samples from it.
            var media = (Source as MediaPlaybackItem)?.Source ?? Source as MediaSource;
            TimeSpan length;
            try { length = media?.Length() ?? TimeSpan.Zero; }
            catch (Exception e) when (e is IOException || e is InvalidDataException)
            {
                MediaFailed?.Invoke(this, new MediaPlayerFailedEventArgs(e.Message));
                return;
            }
            PlaybackSession.NaturalDuration = length;
            // MediaOpened is raised on every Play, including a resume after a pause, whereas UWP
            // raises it once when the source has been opened.
            MediaOpened?.Invoke(this, null);
            var run = ++playing;
            PlaybackSession.SetState(MediaPlaybackState.Playing);
            Task.Run(async () =>
            {
                // A pause or another source during the wait ends this run where it stood.
                while (PlaybackSession.Position < length)
                {
                    await Task.Delay(50);
                    if (run != playing) return;
                    PlaybackSession.Advance(PlaybackSession.Position + TimeSpan.FromMilliseconds(50));
                }
                PlaybackSession.SetState(MediaPlaybackState.Paused);
                MediaEnded?.Invoke(this, null);
            });
        }

        public void Pause()
        {
            playing++;
            if (PlaybackSession.PlaybackState == MediaPlaybackState.Playing) PlaybackSession.SetState(MediaPlaybackState.Paused);
        }

        public void Dispose() => Pause();
    }

    public sealed class MediaPlayerFailedEventArgs
    {
        internal MediaPlayerFailedEventArgs(string message) { ErrorMessage = message; }
        public string ErrorMessage { get; }
    }

    public interface IMediaPlaybackSource { }
}

namespace Windows.Media.Core
{
    using Windows.Media.Playback;

    public sealed class MediaSource : IMediaPlaybackSource
    {
        readonly Func<Stream> open;

        MediaSource(Func<Stream> open, string contentType) { this.open = open; ContentType = contentType; }

        internal string ContentType { get; }

        public static MediaSource CreateFromStream(IRandomAccessStream stream, string contentType) => new MediaSource(() => { stream.Seek(0); return stream.AsStream(); }, contentType);
        public static MediaSource CreateFromStorageFile(StorageFile file) => new MediaSource(() => File.OpenRead(file.Path), file.ContentType);
        /// <summary>
        /// Only a file URI can be read; an http or other URI yields no stream and so plays for zero
        /// time, instead of streaming as under UWP.
        /// </summary>
        public static MediaSource CreateFromUri(Uri uri) => new MediaSource(() => uri.IsFile ? File.OpenRead(uri.LocalPath) : null, "");

        /// <summary>
        /// The playing time of a RIFF/WAVE source (byte rate and data size from its header) or of an MP4 one (its movie header);
        /// other kinds play at once.
        /// </summary>
        internal TimeSpan Length()
        {
            var stream = open();
            if (stream == null) return TimeSpan.Zero;
            var reader = new BinaryReader(stream);
            if (stream.Length >= 8 && new string(reader.ReadChars(8)).EndsWith("ftyp")) return Mp4Length(stream, stream.Length);
            stream.Position = 0;
            if (stream.Length < 12 || new string(reader.ReadChars(4)) != "RIFF") return TimeSpan.Zero;
            reader.ReadInt32();
            if (new string(reader.ReadChars(4)) != "WAVE") throw new InvalidDataException("not a WAVE file");
            int byteRate = 0;
            while (stream.Position + 8 <= stream.Length)
            {
                var chunk = new string(reader.ReadChars(4));
                var size = reader.ReadInt32();
                if (chunk == "fmt ")
                {
                    reader.ReadBytes(8);
                    byteRate = reader.ReadInt32();
                    reader.ReadBytes(size - 12);
                }
                else if (chunk == "data")
                {
                    if (byteRate <= 0) throw new InvalidDataException("WAVE data before its format");
                    // espeak-ng writes an unknown length (0x7FFFFFFF) to a pipe: the data runs to the end.
                    var length = size < 0 || stream.Position + size > stream.Length ? stream.Length - stream.Position : size;
                    return TimeSpan.FromSeconds((double)length / byteRate);
                }
                else stream.Position += size;
            }
            throw new InvalidDataException("WAVE without data");
        }

        // The boxes from the stream's position to the end given: the movie box's header holds the time scale and the duration.
        static TimeSpan Mp4Length(Stream stream, long end)
        {
            stream.Position = 0;
            while (stream.Position + 8 <= end)
            {
                var start = stream.Position;
                var header = new byte[8];
                stream.Read(header, 0, 8);
                var size = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
                var type = global::System.Text.Encoding.ASCII.GetString(header, 4, 4);
                if (type == "moov") end = start + size;
                else if (type == "mvhd")
                {
                    var body = new byte[20];
                    stream.Read(body, 0, 20);
                    uint Word(int at) => (uint)((body[at] << 24) | (body[at + 1] << 16) | (body[at + 2] << 8) | body[at + 3]);
                    return TimeSpan.FromSeconds((double)Word(16) / Word(12));
                }
                else stream.Position = start + size;
                if (size < 8) break;
            }
            throw new InvalidDataException("MP4 without a movie header");
        }
    }

    public sealed class AudioStreamDescriptor
    {
        public AudioStreamDescriptor(AudioEncodingProperties encodingProperties) { EncodingProperties = encodingProperties; }
        public AudioEncodingProperties EncodingProperties { get; }
    }

    /// <summary>Samples are requested by the player; without an audio device nobody plays them here.</summary>
    public sealed class MediaStreamSource : IMediaPlaybackSource
    {
        public MediaStreamSource(AudioStreamDescriptor descriptor) { Descriptor = descriptor; }
        public AudioStreamDescriptor Descriptor { get; }
        public event TypedEventHandler<MediaStreamSource, MediaStreamSourceSampleRequestedEventArgs> SampleRequested;
    }

    public sealed class MediaStreamSourceSampleRequestedEventArgs
    {
        public MediaStreamSourceSampleRequest Request { get; } = new MediaStreamSourceSampleRequest();
    }

    public sealed class MediaStreamSourceSampleRequest
    {
        public MediaStreamSample Sample { get; set; }
        public MediaStreamSourceSampleRequestDeferral GetDeferral() => new MediaStreamSourceSampleRequestDeferral();
    }

    public sealed class MediaStreamSourceSampleRequestDeferral { public void Complete() { } }

    public sealed class MediaStreamSample
    {
        MediaStreamSample(byte[] data, TimeSpan timestamp) { Data = data; Timestamp = timestamp; }
        internal byte[] Data { get; }
        public TimeSpan Timestamp { get; }
        public bool KeyFrame { get; set; }

        public static IAsyncOperation<MediaStreamSample> CreateFromStreamAsync(IInputStream stream, uint count, TimeSpan timestamp)
        {
            var data = new byte[count];
            // Only a RandomAccessStream works here, and any other IInputStream throws
            // InvalidCastException, though UWP accepts any; a single Read fills the sample, so it
            // can hold fewer bytes than count.
            var read = ((RandomAccessStream)stream).AsStream().Read(data, 0, (int)count);
            Array.Resize(ref data, read);
            return Task.FromResult(new MediaStreamSample(data, timestamp)).AsAsyncOperation();
        }
    }

    public interface IMediaCue { }

    public sealed class SpeechCue : IMediaCue
    {
        public int? StartPositionInInput { get; set; }
        public int? EndPositionInInput { get; set; }
        public string Text { get; set; }
    }

    public sealed class MediaCueEventArgs
    {
        internal MediaCueEventArgs(IMediaCue cue) { Cue = cue; }
        public IMediaCue Cue { get; }
    }

    public sealed class TimedMetadataTrack
    {
        public string Id { get; set; } = "";
        public string Label { get; set; } = "";
        internal TimedMetadataTrackPresentationMode PresentationMode { get; set; }
        /// <summary>
        /// CueEntered is never raised, so no word or sentence cues arrive even with
        /// IncludeWordBoundaryMetadata or IncludeSentenceBoundaryMetadata set, while UWP's
        /// synthesis stream carries timed metadata tracks whose cues fire during playback.
        /// </summary>
        public event TypedEventHandler<TimedMetadataTrack, MediaCueEventArgs> CueEntered;
    }
}

namespace Windows.Media.MediaProperties
{
    public sealed class MediaPropertySet : Dictionary<Guid, object> { }

    public interface IMediaEncodingProperties
    {
        string Subtype { get; }
        MediaPropertySet Properties { get; }
    }

    public sealed class AudioEncodingProperties : IMediaEncodingProperties
    {
        public MediaPropertySet Properties { get; } = new MediaPropertySet();
        public uint SampleRate { get; set; }
        public uint ChannelCount { get; set; }
        public uint BitsPerSample { get; set; }
        public string Subtype { get; set; }
        public static AudioEncodingProperties CreatePcm(uint sampleRate, uint channelCount, uint bitsPerSample) =>
            new AudioEncodingProperties { SampleRate = sampleRate, ChannelCount = channelCount, BitsPerSample = bitsPerSample, Subtype = "PCM" };
    }

    public sealed class ImageEncodingProperties : IMediaEncodingProperties
    {
        public MediaPropertySet Properties { get; } = new MediaPropertySet();
        public string Subtype { get; set; }
        public static ImageEncodingProperties CreateJpeg() => new ImageEncodingProperties { Subtype = "JPEG" };
    }

    public sealed class VideoEncodingProperties : IMediaEncodingProperties
    {
        public MediaPropertySet Properties { get; } = new MediaPropertySet();
        public string Subtype { get; set; }
        public uint Width { get; set; }
        public uint Height { get; set; }
    }
}

namespace Windows.Media.SpeechSynthesis
{
    public enum VoiceGender { Male, Female }

    public sealed class VoiceInformation
    {
        internal VoiceInformation(string id, string language, VoiceGender gender) { Id = id; Language = language; DisplayName = "eSpeak " + language; Gender = gender; }
        public string Id { get; }
        public string DisplayName { get; }
        public string Language { get; }
        public VoiceGender Gender { get; }
        public string Description => DisplayName;
    }

    public sealed class SpeechSynthesizerOptions
    {
        public bool IncludeWordBoundaryMetadata { get; set; }
        public bool IncludeSentenceBoundaryMetadata { get; set; }
        public double SpeakingRate { get; set; } = 1;
    }

    public sealed class SpeechSynthesisStream : RandomAccessStream
    {
        internal SpeechSynthesisStream(byte[] wav) : base(new MemoryStream(wav), "audio/wav") { }
    }

    /// <summary>
    /// The system voices are espeak-ng's (`espeak-ng --voices`); synthesis runs `espeak-ng --stdout` and returns its WAV.
    /// </summary>
    public sealed class SpeechSynthesizer : IDisposable
    {
        static IReadOnlyList<VoiceInformation> allVoices;

        /// <summary>
        /// Without espeak-ng installed this list is empty and DefaultVoice is null, and synthesis
        /// faults with the Win32Exception from starting the program; UWP always has its own system
        /// voices.
        /// </summary>
        public static IReadOnlyList<VoiceInformation> AllVoices => allVoices ??= ListVoices();

        public static VoiceInformation DefaultVoice => AllVoices.FirstOrDefault(v => v.Language == "en-us" || v.Language == "en") ?? AllVoices.FirstOrDefault();

        public VoiceInformation Voice { get; set; } = DefaultVoice;
        public SpeechSynthesizerOptions Options { get; set; } = new SpeechSynthesizerOptions();

        public IAsyncOperation<SpeechSynthesisStream> SynthesizeTextToStreamAsync(string text) => Task.Run(() =>
        {
            // The speed is 175 words per minute times SpeakingRate, truncated: 1.5 gives -s 262
            // and 0.5 gives -s 87.
            var args = "--stdout -s " + (int)(175 * Options.SpeakingRate) + (Voice == null ? "" : " -v " + Voice.Id);
            using (var espeak = Start(args, true))
            {
                espeak.StandardInput.Write(text);
                espeak.StandardInput.Close();
                var wav = new MemoryStream();
                espeak.StandardOutput.BaseStream.CopyTo(wav);
                espeak.WaitForExit();
                if (espeak.ExitCode != 0) throw new InvalidOperationException("espeak-ng: " + espeak.StandardError.ReadToEnd());
                return new SpeechSynthesisStream(wav.ToArray());
            }
        }).AsAsyncOperation();

        static Process Start(string args, bool input) => Process.Start(new ProcessStartInfo("espeak-ng", args)
        {
            RedirectStandardInput = input, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        });

        // `espeak-ng --voices` lists "Pty Language Age/Gender VoiceName File Other": the language is the voice id.
        static IReadOnlyList<VoiceInformation> ListVoices()
        {
            try
            {
                using (var espeak = Start("--voices", false))
                {
                    var lines = espeak.StandardOutput.ReadToEnd().Split('\n').Skip(1);
                    espeak.WaitForExit();
                    // Id and Language are both the espeak-ng language code, and DisplayName is
                    // "eSpeak" followed by it, unlike UWP's named voices with their own ids.
                    return lines.Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Where(c => c.Length >= 4)
                        .Select(c => new VoiceInformation(c[1], c[1], c[2].EndsWith("F") ? VoiceGender.Female : VoiceGender.Male)).ToList();
                }
            }
            catch (global::System.ComponentModel.Win32Exception) { return new List<VoiceInformation>(); }
        }

        public void Dispose() { }
    }
}

namespace Windows.Media.Capture
{
    public enum MediaStreamType { VideoPreview, VideoRecord, Audio, Photo }

    public sealed class MediaCaptureInitializationSettings
    {
        public string VideoDeviceId { get; set; }
    }

    public sealed class VideoDeviceController
    {
        /// <summary>
        /// Always returns empty video properties with Width and Height 0, where UWP reports the
        /// stream's current format and resolution.
        /// </summary>
        public IMediaEncodingProperties GetMediaStreamProperties(MediaStreamType mediaStreamType) => new VideoEncodingProperties();
    }

    /// <summary>
    /// The camera (a device) of the id DeviceInformation lists: its frames are the images of that folder, in name order, as they
    /// are when each photo is taken; with no camera, or no image there, initializing fails as it does on a PC without one.
    /// </summary>
    public sealed class MediaCapture : IDisposable
    {
        string folder;
        int next;

        public VideoDeviceController VideoDeviceController { get; } = new VideoDeviceController();

        public IAsyncAction InitializeAsync(MediaCaptureInitializationSettings settings) => Task.Run(() =>
        {
            if (settings.VideoDeviceId == null || Frames(settings.VideoDeviceId).Length == 0)
                throw new UnauthorizedAccessException("No capture device");
            folder = settings.VideoDeviceId;
        }).AsAsyncAction();

        static string[] Frames(string folder) => Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f).ToArray() : new string[0];

        public IAsyncAction StartPreviewAsync() => (folder == null ? Task.FromException(new InvalidOperationException("No capture device")) : Task.CompletedTask).AsAsyncAction();
        public IAsyncAction StopPreviewAsync() => Task.CompletedTask.AsAsyncAction();
        public IAsyncAction SetEncodingPropertiesAsync(MediaStreamType mediaStreamType, IMediaEncodingProperties mediaEncodingProperties, object encoderProperties) => Task.CompletedTask.AsAsyncAction();

        /// <summary>The next frame, encoded as a JPEG into the stream, which is left at its start for the decoder.</summary>
        public IAsyncAction CapturePhotoToStreamAsync(ImageEncodingProperties type, IRandomAccessStream stream) => Task.Run(() =>
        {
            var frames = folder == null ? new string[0] : Frames(folder);
            if (frames.Length == 0) throw new InvalidOperationException("No capture device");
            // The type argument and any encoding properties are ignored, so every photo is a JPEG
            // of quality 90; frames cycle through the folder, so with three images the fourth
            // photo is the first image again.
            using (var frame = SkiaSharp.SKBitmap.Decode(frames[next++ % frames.Length]) ?? throw new InvalidDataException("Not an image"))
            using (var image = SkiaSharp.SKImage.FromBitmap(frame))
            using (var jpeg = image.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 90))
                jpeg.SaveTo(stream.AsStream());
            stream.Seek(0);
        }).AsAsyncAction();

        public void Dispose() => folder = null;
    }
}
