// Stand-in for PCLStorage (UWP): files and folders over System.IO; local storage is the package's LocalState folder. As on its
// platform, '\' separates the folders of a path or name.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public enum FileAccess { Read, ReadAndWrite }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
        Task<IFile> GetFileFromPathAsync(string path);
        Task<IFolder> GetFolderFromPathAsync(string path);
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFolder> GetFolderAsync(string name);
        Task<IList<IFile>> GetFilesAsync();
        Task<IList<IFolder>> GetFoldersAsync();
        Task DeleteAsync();
    }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
        Task DeleteAsync();
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new FileSystemFolders();

        class FileSystemFolders : IFileSystem
        {
            public IFolder LocalStorage => new Folder(Windows.Storage.ApplicationData.Current.LocalFolder.Path);

            public Task<IFile> GetFileFromPathAsync(string path) => Task.FromResult<IFile>(File.Exists(path = Folder.Local(path)) ? new FileItem(path) : null);

            public Task<IFolder> GetFolderFromPathAsync(string path) => Task.FromResult<IFolder>(Directory.Exists(path = Folder.Local(path)) ? new Folder(path) : null);
        }
    }

    class Folder : IFolder
    {
        public Folder(string path) { Path = path; }

        internal static string Local(string path) => path?.Replace('\\', System.IO.Path.DirectorySeparatorChar);

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }

        public async Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option) =>
            new FileItem((await new Windows.Storage.StorageFolder(Path).CreateFileAsync(Local(desiredName), (Windows.Storage.CreationCollisionOption)option)).Path);

        /// <summary>
        /// With GenerateUniqueName an existing folder is opened and returned, as with OpenIfExists,
        /// whereas PCLStorage makes a new folder under a changed name.
        /// </summary>
        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, Local(desiredName));
            if (Directory.Exists(path) && option == CreationCollisionOption.FailIfExists) throw new IOException(path + " exists");
            if (Directory.Exists(path) && option == CreationCollisionOption.ReplaceExisting) Directory.Delete(path, true);
            return Task.FromResult<IFolder>(new Folder(Directory.CreateDirectory(path).FullName));
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, Local(name));
            return Directory.Exists(path) ? Task.FromResult<IFolder>(new Folder(path)) : throw new DirectoryNotFoundException(path);
        }

        public Task<IList<IFile>> GetFilesAsync() => Task.FromResult<IList<IFile>>(Directory.GetFiles(Path).Select(f => (IFile)new FileItem(f)).ToList());

        public Task<IList<IFolder>> GetFoldersAsync() => Task.FromResult<IList<IFolder>>(Directory.GetDirectories(Path).Select(d => (IFolder)new Folder(d)).ToList());

        public Task DeleteAsync() => Task.Run(() => Directory.Delete(Path, true));
    }

    class FileItem : IFile
    {
        public FileItem(string path) { Path = path; }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess) => Task.FromResult<Stream>(fileAccess == FileAccess.Read
            ? File.OpenRead(Path) : File.Open(Path, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite));

        public Task DeleteAsync() => Task.Run(() => File.Delete(Path));
    }

    // 006 imports it with using static and takes no member from it.
    public static class PortableEnvironment { }
}
