// Stand-in for the UWP host API (Windows.Storage.FileProperties): file size and dates from System.IO; a sound's duration from its
// RIFF/WAVE header (other kinds last no time, as the media player stand-in plays them), an image's size from its header (SkiaSharp);
// no media tags are read here.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage.FileProperties
{
    public class BasicProperties
    {
        internal BasicProperties(FileInfo info)
        {
            Size = (ulong)info.Length;
            DateModified = info.LastWriteTime;
        }

        public ulong Size { get; }
        public DateTimeOffset DateModified { get; }
    }

    public class StorageItemContentProperties
    {
        readonly StorageFile file;

        internal StorageItemContentProperties(StorageFile file) { this.file = file; }

        TimeSpan Duration() => Windows.Media.Core.MediaSource.CreateFromStorageFile(file).Length();

        public IAsyncOperation<MusicProperties> GetMusicPropertiesAsync() => Task.Run(() => new MusicProperties(Duration())).AsAsyncOperation();
        public IAsyncOperation<VideoProperties> GetVideoPropertiesAsync() => Task.Run(() => new VideoProperties(Duration())).AsAsyncOperation();

        public IAsyncOperation<ImageProperties> GetImagePropertiesAsync() => Task.Run(() =>
        {
            using (var codec = SkiaSharp.SKCodec.Create(file.Path) ?? throw new InvalidDataException("Not an image: " + file.Path))
                return new ImageProperties((uint)codec.Info.Width, (uint)codec.Info.Height);
        }).AsAsyncOperation();
    }

    public partial class MusicProperties
    {
        internal MusicProperties(TimeSpan duration) { Duration = duration; }
        public TimeSpan Duration { get; }
    }

    public partial class VideoProperties
    {
        internal VideoProperties(TimeSpan duration) { Duration = duration; }
        public TimeSpan Duration { get; }
    }

    public class ImageProperties
    {
        internal ImageProperties(uint width, uint height) { Width = width; Height = height; }
        public uint Width { get; }
        public uint Height { get; }
    }
}
