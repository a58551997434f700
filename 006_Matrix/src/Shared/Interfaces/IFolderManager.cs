/*
 * Cross-platform file-system contract. It covers creating, renaming, deleting and listing folders;
 * creating, finding, reading, writing, copying and deleting files; and paths of known folders for
 * documents, pictures, music and videos, each with a profiles variant. Platform file handles
 * travel as object, while CrossFileInfo gives a shared description of a file, and
 * ConvertToCrossFileInfoAsync turns a handle into one.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Matrix.Shared.Utility;

namespace Matrix.Shared.Interfaces
{
    public interface IFolderManager
    {
        // Folder Operations

        Task<bool> CreateFolderAsync(string rootFolderPath, string newFolderName);

        Task<bool> WriteIntoFileAsync(string filePath, string text);
        /// <summary>
        /// Returns file content as object, leaving its concrete type to the implementation.
        /// </summary>
        Task<object> GetFileContent(string filePath);

        Task<bool> RenameFolderAsync(string folderPath, string newFolderName);

        Task<bool> DeleteFolderAsync(string folderPath);

        Task<IEnumerable<object>> GetFoldersAsync(string folderPath);
        
        // File Operations

        Task<object> CreateFileAsync(string rootFolderPath, string newFileNameWithExt);

        /// <summary>
        /// Synchronous counterpart of GetFileByNameAsync.
        /// </summary>
        object GetFileByName(string folderPath, string fileName);

        Task<object> GetFileByNameAsync(string folderPath, string fileName);

        /// <summary>
        /// When fileExtensions is omitted, it defaults to null.
        /// </summary>
        Task<IEnumerable<object>> GetFilesByExtensionAsync(string folderPath, string[] fileExtensions = default);
        Task<CrossFileInfo> GetCrossFileByNameAsync(string folderPath, string fileName);
        /// <summary>
        /// Overload that takes one full path instead of a folder and a file name.
        /// </summary>
        Task<CrossFileInfo> GetCrossFileByNameAsync(string fullFilePath);
        Task<IEnumerable<CrossFileInfo>> GetCrossFilesByExtensionAsync(string folderPath, string[] fileExtensions = default);

        /// <summary>
        /// Bridges the object file handles used above to the shared CrossFileInfo form.
        /// </summary>
        Task<CrossFileInfo> ConvertToCrossFileInfoAsync(object file);
        
        Task<string> GetFileDirectoryPathAsync(string filePath);
        Task<string> GetFileNameFromPathAsync(string filePath);

        // CopyTo

        void CopyFolderTo(string sourceFolderPath, string destinationFolderPath, string exceptThisFolder = null);

        Task<bool> CopyFileToAsync(string sourceDirectoryPath, string sourceFileName, string destinationDirectoryPath);
        /// <summary>
        /// Overload that copies a file handle already obtained, such as one from
        /// GetFileByNameAsync.
        /// </summary>
        Task<bool> CopyFileToAsync(object file, string destinationDirectoryPath);

        // DeleteFile

        bool DeleteFile(object file);
        /// <summary>
        /// Deletion comes in handle, full-path and folder-plus-name forms, both synchronous and
        /// asynchronous, and each returns a bool.
        /// </summary>
        bool DeleteFile(string filePath);
        Task<bool> DeleteFileAsync(object file);
        Task<bool> DeleteFileAsync(string directoryPath, string fileName);
        Task<bool> DeleteFileAsync(string filePath);

        /// <summary>
        /// Takes a full file path and returns a writable Stream.
        /// </summary>
        Task<Stream> OpenStreamForWrite(string fullFilePath);

        // Known folders

        string GetDocumentsMatrixFolderPath();
        string GetPicturesMatrixFolderPath();
        string GetMusicMatrixFolderPath();
        string GetVideosMatrixFolderPath();

        /// <summary>
        /// Profiles variants of the four known-folder paths above.
        /// </summary>
        string GetDocumentsMatrixProfilesFolderPath();
        string GetPicturesMatrixProfilesFolderPath();
        string GetMusicMatrixProfilesFolderPath();
        string GetVideosMatrixProfilesFolderPath();
    }
}
