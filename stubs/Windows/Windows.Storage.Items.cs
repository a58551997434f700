// Stand-in for the UWP host API (Windows.Storage): the rest of the folder and file operations the head uses, over System.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;
using IOPath = System.IO.Path;

namespace Windows.Storage
{
    public enum FileAccessMode { Read, ReadWrite }
    public enum NameCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists }
    public enum StorageDeleteOption { Default, PermanentDelete }

    static class Names
    {
        // The free name for an item in a folder: "name (2).ext", "name (3).ext", ... when the name is taken.
        internal static string Resolve(string folder, string name, NameCollisionOption option)
        {
            var path = IOPath.Combine(folder, name);
            if (!File.Exists(path) && !Directory.Exists(path) || option == NameCollisionOption.ReplaceExisting) return path;
            if (option == NameCollisionOption.FailIfExists) throw new IOException(path + " exists");
            for (int i = 2; ; i++)
            {
                var candidate = IOPath.Combine(folder, $"{IOPath.GetFileNameWithoutExtension(name)} ({i}){IOPath.GetExtension(name)}");
                if (!File.Exists(candidate) && !Directory.Exists(candidate)) return candidate;
            }
        }
    }

    public partial class StorageFolder
    {
        public string DisplayName => Name;

        public IAsyncOperation<StorageFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option) => Task.Run(() =>
        {
            var path = IOPath.Combine(Path, desiredName);
            if (Directory.Exists(path))
            {
                if (option == CreationCollisionOption.FailIfExists) throw new IOException(path + " exists");
                if (option == CreationCollisionOption.ReplaceExisting) Directory.Delete(path, true);
                if (option == CreationCollisionOption.GenerateUniqueName) path = Names.Resolve(Path, desiredName, NameCollisionOption.GenerateUniqueName);
            }
            return new StorageFolder(Directory.CreateDirectory(path).FullName);
        }).AsAsyncOperation();

        public IAsyncOperation<StorageFolder> GetFolderAsync(string name) => GetFolderFromPathAsync(IOPath.Combine(Path, name));

        public IAsyncOperation<StorageFile> GetFileAsync(string name) => StorageFile.GetFileFromPathAsync(IOPath.Combine(Path, name));

        public IAsyncOperation<IReadOnlyList<StorageFile>> GetFilesAsync() =>
            Task.Run(() => (IReadOnlyList<StorageFile>)Directory.GetFiles(Path).OrderBy(f => f).Select(f => new StorageFile(f)).ToList()).AsAsyncOperation();

        public IAsyncOperation<IReadOnlyList<StorageFolder>> GetFoldersAsync() =>
            Task.Run(() => (IReadOnlyList<StorageFolder>)Directory.GetDirectories(Path).OrderBy(f => f).Select(f => new StorageFolder(f)).ToList()).AsAsyncOperation();

        public IAsyncAction RenameAsync(string desiredName) => RenameAsync(desiredName, NameCollisionOption.FailIfExists);

        public IAsyncAction RenameAsync(string desiredName, NameCollisionOption option) => Task.Run(() =>
        {
            // An item renamed to the name it has keeps it: it does not collide with itself.
            if (IOPath.Combine(IOPath.GetDirectoryName(Path), desiredName) == Path) return;
            var path = Names.Resolve(IOPath.GetDirectoryName(Path), desiredName, option);
            if (option == NameCollisionOption.ReplaceExisting && Directory.Exists(path)) Directory.Delete(path, true);
            Directory.Move(Path, path);
            Path = path;
        }).AsAsyncAction();

        public IAsyncAction DeleteAsync() => DeleteAsync(StorageDeleteOption.Default);

        /// <summary>
        /// The option is ignored here, so the folder and everything in it are always deleted
        /// permanently. On the platform, Default sends the item to the Recycle Bin where it can,
        /// and only PermanentDelete removes it outright.
        /// </summary>
        public IAsyncAction DeleteAsync(StorageDeleteOption option) => Task.Run(() => Directory.Delete(Path, true)).AsAsyncAction();
    }

    public partial class StorageFile
    {
        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path) =>
            Task.Run(() => File.Exists(path) ? new StorageFile(IOPath.GetFullPath(path)) : throw new FileNotFoundException(path)).AsAsyncOperation();

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode) =>
            Task.Run(() => (IRandomAccessStream)new RandomAccessStream(accessMode == FileAccessMode.Read ? OpenRead() : OpenWrite())).AsAsyncOperation();

        public Task<Stream> OpenStreamForWriteAsync() => Task.FromResult<Stream>(OpenWrite());

        public IAsyncOperation<StorageFile> CopyAsync(StorageFolder destinationFolder, string desiredNewName, NameCollisionOption option) => Task.Run(() =>
        {
            var path = Names.Resolve(destinationFolder.Path, desiredNewName, option);
            File.Copy(Path, path, true);
            return new StorageFile(path);
        }).AsAsyncOperation();

        public IAsyncAction RenameAsync(string desiredName) => RenameAsync(desiredName, NameCollisionOption.FailIfExists);

        public IAsyncAction RenameAsync(string desiredName, NameCollisionOption option) => Task.Run(() =>
        {
            // An item renamed to the name it has keeps it: it does not collide with itself.
            if (IOPath.Combine(IOPath.GetDirectoryName(Path), desiredName) == Path) return;
            var path = Names.Resolve(IOPath.GetDirectoryName(Path), desiredName, option);
            if (option == NameCollisionOption.ReplaceExisting && File.Exists(path)) File.Delete(path);
            File.Move(Path, path);
            Path = path;
        }).AsAsyncAction();

        public IAsyncAction DeleteAsync() => DeleteAsync(StorageDeleteOption.Default);

        /// <summary>
        /// The option is ignored, so the file is always deleted permanently. On the platform,
        /// Default moves it to the Recycle Bin when possible.
        /// </summary>
        public IAsyncAction DeleteAsync(StorageDeleteOption option) => Task.Run(() => File.Delete(Path)).AsAsyncAction();
    }

    public static partial class FileIO
    {
        public static IAsyncAction WriteTextAsync(StorageFile file, string contents) => Task.Run(() => File.WriteAllText(file.Path, contents)).AsAsyncAction();
    }
}

namespace Windows.Storage.FileProperties
{
    public partial class MusicProperties
    {
        public string Title { get; }
        public string Artist { get; }
    }

    public partial class VideoProperties
    {
        public uint Bitrate { get; }
        public uint Width { get; }
        public uint Height { get; }
    }
}

namespace Windows.Storage.FileProperties
{
    public enum PhotoOrientation { Unspecified = 0, Normal = 1, FlipHorizontal = 2, Rotate180 = 3, FlipVertical = 4, Transpose = 5, Rotate270 = 6, Transverse = 7, Rotate90 = 8 }
}
