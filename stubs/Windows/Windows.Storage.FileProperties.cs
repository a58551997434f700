// Stand-in for the UWP host API (Windows.Storage.FileProperties): file size and dates from System.IO; no media tags are read here.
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
        // The Windows property system is not here: no music, video or image properties are known (null, as the callers allow).
        public IAsyncOperation<MusicProperties> GetMusicPropertiesAsync() => Task.FromResult<MusicProperties>(null).AsAsyncOperation();
        public IAsyncOperation<VideoProperties> GetVideoPropertiesAsync() => Task.FromResult<VideoProperties>(null).AsAsyncOperation();
        public IAsyncOperation<ImageProperties> GetImagePropertiesAsync() => Task.FromResult<ImageProperties>(null).AsAsyncOperation();
    }

    public partial class MusicProperties
    {
        public TimeSpan Duration { get; }
    }

    public partial class VideoProperties
    {
        public TimeSpan Duration { get; }
    }

    public class ImageProperties
    {
        public uint Width { get; }
        public uint Height { get; }
    }
}
