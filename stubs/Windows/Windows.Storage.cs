// Stand-in for the UWP host API (Windows.Storage): app data folder, files and folders over System.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using IOPath = System.IO.Path;
using Windows.Foundation;
using Windows.Storage.FileProperties;

namespace Windows.Storage
{
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        // The package's LocalState folder: the UWP_LOCALFOLDER setting (read at each use, the host names it), else a folder
        // named after the head under the user's local data.
        public StorageFolder LocalFolder => new StorageFolder(Directory.CreateDirectory(Environment.GetEnvironmentVariable("UWP_LOCALFOLDER")
            ?? IOPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Assembly.GetEntryAssembly()?.GetName().Name ?? "App", "LocalState")).FullName);
    }

    public partial class StorageFolder
    {
        public StorageFolder(string path) { Path = path; }

        public string Path { get; private set; }
        public string Name => IOPath.GetFileName(Path);

        public static IAsyncOperation<StorageFolder> GetFolderFromPathAsync(string path) =>
            Task.Run(() => Directory.Exists(path) ? new StorageFolder(IOPath.GetFullPath(path)) : throw new FileNotFoundException(path)).AsAsyncOperation();

        public IAsyncOperation<StorageFolder> GetParentAsync()
        {
            var parent = Directory.GetParent(Path);
            return Task.FromResult(parent == null ? null : new StorageFolder(parent.FullName)).AsAsyncOperation();
        }

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption option) => Task.Run(() =>
        {
            var path = IOPath.Combine(Path, desiredName);
            if (File.Exists(path))
            {
                if (option == CreationCollisionOption.FailIfExists) throw new IOException(path + " exists");
                if (option == CreationCollisionOption.GenerateUniqueName)
                    for (int i = 2; File.Exists(path); i++)
                        path = IOPath.Combine(Path, $"{IOPath.GetFileNameWithoutExtension(desiredName)} ({i}){IOPath.GetExtension(desiredName)}");
            }
            if (option != CreationCollisionOption.OpenIfExists || !File.Exists(path))
                File.Create(path).Dispose();
            return new StorageFile(path);
        }).AsAsyncOperation();
    }

    public partial class StorageFile
    {
        static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>
        {
            [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".png"] = "image/png", [".gif"] = "image/gif", [".bmp"] = "image/bmp", [".svg"] = "image/svg+xml",
            [".mp3"] = "audio/mpeg", [".wav"] = "audio/wav", [".wma"] = "audio/x-ms-wma", [".m4a"] = "audio/mp4",
            [".mp4"] = "video/mp4", [".avi"] = "video/avi", [".wmv"] = "video/x-ms-wmv", [".mkv"] = "video/x-matroska",
            [".pdf"] = "application/pdf", [".txt"] = "text/plain", [".html"] = "text/html", [".xml"] = "text/xml",
            [".doc"] = "application/msword", [".docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document", [".rtf"] = "application/rtf",
        };

        public StorageFile(string path) { Path = path; }

        public string Path { get; private set; }
        public string Name => IOPath.GetFileName(Path);
        public string DisplayName => IOPath.GetFileNameWithoutExtension(Path);
        public string FileType => IOPath.GetExtension(Path);
        /// <summary>
        /// An extension missing from the table gives an empty string here, whereas the platform
        /// looks up the content type registered on the system.
        /// </summary>
        public string ContentType => ContentTypes.TryGetValue(FileType.ToLowerInvariant(), out var type) ? type : "";
        public DateTimeOffset DateCreated => File.GetCreationTime(Path);
        public StorageItemContentProperties Properties => new StorageItemContentProperties(this);

        public Task<Stream> OpenStreamForReadAsync() => Task.FromResult<Stream>(OpenRead());

        // As on the platform, a file open for reading may be written, moved or deleted meanwhile, and a file open for writing
        // may be read.
        Stream OpenRead() => new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);

        Stream OpenWrite() => File.Open(Path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);

        public IAsyncOperation<BasicProperties> GetBasicPropertiesAsync() => Task.Run(() => new BasicProperties(new FileInfo(Path))).AsAsyncOperation();
    }

    public static partial class FileIO
    {
        public static IAsyncAction AppendTextAsync(StorageFile file, string contents) => Task.Run(() => File.AppendAllText(file.Path, contents)).AsAsyncAction();

        public static IAsyncOperation<IList<string>> ReadLinesAsync(StorageFile file) => Task.Run(() => (IList<string>)File.ReadAllLines(file.Path).ToList()).AsAsyncOperation();

        public static IAsyncAction WriteLinesAsync(StorageFile file, IEnumerable<string> lines) => Task.Run(() => File.WriteAllLines(file.Path, lines)).AsAsyncAction();
    }
}
