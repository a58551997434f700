// Stand-in for the UWP host API (Windows.Storage): the rest of the folder and file operations the head uses, over System.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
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

        public Task<StorageFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            var path = IOPath.Combine(Path, desiredName);
            if (Directory.Exists(path))
            {
                if (option == CreationCollisionOption.FailIfExists) throw new IOException(path + " exists");
                if (option == CreationCollisionOption.ReplaceExisting) Directory.Delete(path, true);
                if (option == CreationCollisionOption.GenerateUniqueName) path = Names.Resolve(Path, desiredName, NameCollisionOption.GenerateUniqueName);
            }
            return Task.FromResult(new StorageFolder(Directory.CreateDirectory(path).FullName));
        }

        public Task<StorageFolder> GetFolderAsync(string name) => GetFolderFromPathAsync(IOPath.Combine(Path, name));

        public Task<StorageFile> GetFileAsync(string name) => StorageFile.GetFileFromPathAsync(IOPath.Combine(Path, name));

        public Task<IReadOnlyList<StorageFile>> GetFilesAsync() =>
            Task.FromResult((IReadOnlyList<StorageFile>)Directory.GetFiles(Path).OrderBy(f => f).Select(f => new StorageFile(f)).ToList());

        public Task<IReadOnlyList<StorageFolder>> GetFoldersAsync() =>
            Task.FromResult((IReadOnlyList<StorageFolder>)Directory.GetDirectories(Path).OrderBy(f => f).Select(f => new StorageFolder(f)).ToList());

        public Task RenameAsync(string desiredName) => RenameAsync(desiredName, NameCollisionOption.FailIfExists);

        public Task RenameAsync(string desiredName, NameCollisionOption option)
        {
            var path = Names.Resolve(IOPath.GetDirectoryName(Path), desiredName, option);
            if (option == NameCollisionOption.ReplaceExisting && Directory.Exists(path)) Directory.Delete(path, true);
            Directory.Move(Path, path);
            Path = path;
            return Task.CompletedTask;
        }

        public Task DeleteAsync() => DeleteAsync(StorageDeleteOption.Default);

        public Task DeleteAsync(StorageDeleteOption option) => Task.Run(() => Directory.Delete(Path, true));
    }

    public partial class StorageFile
    {
        public static Task<StorageFile> GetFileFromPathAsync(string path) =>
            File.Exists(path) ? Task.FromResult(new StorageFile(IOPath.GetFullPath(path))) : throw new FileNotFoundException(path);

        public Task<IRandomAccessStream> OpenAsync(FileAccessMode accessMode) =>
            Task.FromResult<IRandomAccessStream>(new RandomAccessStream(accessMode == FileAccessMode.Read ? File.OpenRead(Path) : File.Open(Path, FileMode.OpenOrCreate, FileAccess.ReadWrite)));

        public Task<Stream> OpenStreamForWriteAsync() => Task.FromResult<Stream>(File.Open(Path, FileMode.OpenOrCreate, FileAccess.ReadWrite));

        public Task<StorageFile> CopyAsync(StorageFolder destinationFolder, string desiredNewName, NameCollisionOption option)
        {
            var path = Names.Resolve(destinationFolder.Path, desiredNewName, option);
            File.Copy(Path, path, true);
            return Task.FromResult(new StorageFile(path));
        }

        public Task RenameAsync(string desiredName) => RenameAsync(desiredName, NameCollisionOption.FailIfExists);

        public Task RenameAsync(string desiredName, NameCollisionOption option)
        {
            var path = Names.Resolve(IOPath.GetDirectoryName(Path), desiredName, option);
            if (option == NameCollisionOption.ReplaceExisting && File.Exists(path)) File.Delete(path);
            File.Move(Path, path);
            Path = path;
            return Task.CompletedTask;
        }

        public Task DeleteAsync() => DeleteAsync(StorageDeleteOption.Default);

        public Task DeleteAsync(StorageDeleteOption option) => Task.Run(() => File.Delete(Path));
    }

    public static partial class FileIO
    {
        public static Task WriteTextAsync(StorageFile file, string contents) => Task.Run(() => File.WriteAllText(file.Path, contents));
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
