/*
 * Maps the shared IFolderManager operations onto the UWP storage API by resolving string paths to
 * StorageFolder and StorageFile objects. Those objects are returned typed as object or wrapped in
 * CrossFileInfo rather than as Windows types. Most members catch every exception and report
 * failure as false or null instead of throwing. The path-splitting helpers
 * GetFileDirectoryPathAsync and GetFileNameFromPathAsync feed the write and delete methods, which
 * then re-resolve the file through GetFileByNameAsync or GetFileByName. CopyFolderTo,
 * GetFileContent and the special-folder path getters use System.IO and Environment directly rather
 * than Windows.Storage.
 */
#region USINGS

using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Windows.Storage;
using Windows.Storage.FileProperties;

#endregion

namespace Matrix.UWP
{
    public class FolderManager : IFolderManager
    {
        #region UWP INTERFACE
        
        /// <summary>
        /// Returns true only when the path resolves to a folder. Blank input returns false early,
        /// and any failure to open the path is swallowed and also yields false, whether the path is
        /// missing, malformed or not accessible.
        /// </summary>
        public async Task<bool> CheckFolder(string folderPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(folderPath))
                    return false;

                StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(folderPath);

                if (folder != null)
                    return true;
            }
            catch
            {

            }

            return false;
        }

        public async Task<object> CreateFileAsync(string rootFolderPath, string newFileNameWithExt)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(rootFolderPath) || string.IsNullOrWhiteSpace(newFileNameWithExt))
                    return null;

                // Only forward slashes are replaced, so "a/b.txt" becomes the single name
                // "a_b.txt" inside the root folder rather than a file in a subfolder; backslashes
                // pass through unchanged.
                newFileNameWithExt = newFileNameWithExt.Replace('/', '_');

                StorageFolder rootFolder = await StorageFolder.GetFolderFromPathAsync(rootFolderPath);

                // OpenIfExists returns the file already on disk when the name is taken, so calling
                // this twice yields the same file instead of a renamed copy or an error.
                StorageFile resultFile = await rootFolder.CreateFileAsync(newFileNameWithExt, CreationCollisionOption.OpenIfExists);

                return resultFile;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + " - check if the rootFolderPath value exist.");
                return null;
            }
        }

        /// <summary>
        /// Writes only to a file that already exists. The path is split into directory and name and
        /// the file is looked up; a null lookup falls through to false, which covers a missing file
        /// and a path without any separator. WriteTextAsync replaces the whole content with text.
        /// </summary>
        public async Task<bool> WriteIntoFileAsync(string filePath, string text)
        {
            try
            {
                var dir = await GetFileDirectoryPathAsync(filePath);
                var name = await GetFileNameFromPathAsync(filePath);

                Windows.Storage.StorageFile file = await GetFileByNameAsync(dir, name) as Windows.Storage.StorageFile;

                if(file != null)
                {
                    await Windows.Storage.FileIO.WriteTextAsync(file, text);

                    return true;
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("Exception catched in UWP FolderManager.WriteIntoFileAsync(...): " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Reads through System.IO rather than the StorageFile API and returns the whole text boxed
        /// as object; any read failure returns null, the same value as blank input.
        /// </summary>
        public async Task<object> GetFileContent(string filePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath))
                    return null;

                var result = await File.ReadAllTextAsync(filePath);
                return result;
            }
            catch (Exception e)
            {
                Debug.WriteLine("Exception catched in UWP FolderManager.GetFileContent(...): " + e.Message);
            }

            return null;
        }

        public async Task<bool> CreateFolderAsync(string rootFolderPath, string newFolderName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(rootFolderPath) || string.IsNullOrWhiteSpace(newFolderName))
                    return false;

                StorageFolder rootFolder = await StorageFolder.GetFolderFromPathAsync(rootFolderPath);

                // OpenIfExists makes an existing folder of that name count as success, so true
                // means the folder is present afterwards, not that it was newly made.
                await rootFolder.CreateFolderAsync(newFolderName, CreationCollisionOption.OpenIfExists);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + " - check if the rootFolderPath value exist.");
                return false;
            }
        }

        public async Task<bool> RenameFolderAsync(string folderPath, string newFolderName)
        {
            try
            {
                StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(folderPath);
                // With GenerateUniqueName a clash with a sibling folder does not fail; the folder
                // gets a generated name instead, so its final name can differ from newFolderName
                // while the method still returns true.
                await folder.RenameAsync(newFolderName, NameCollisionOption.GenerateUniqueName);

                return true;
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);

                return false;
            }
        }

        public async Task<bool> DeleteFolderAsync(string folderPath)
        {
            try
            {
                StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(folderPath);

                // The folder is deleted only when its reported Path equals the given string
                // exactly under ordinal comparison; a path that resolves but is spelled
                // differently returns false and deletes nothing.
                if(folder.Path == folderPath)
                {
                    await folder.DeleteAsync(StorageDeleteOption.Default);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);

                return false;
            }
        }

        public async Task<IEnumerable<object>> GetFoldersAsync(string folderPath)
        {
            try
            {
                StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(folderPath);
                // ToList materialises the folder list so callers can enumerate it more than once;
                // each element is a StorageFolder typed as object, and any failure returns null
                // rather than an empty list.
                IEnumerable<object> foldersObjects = (await folder.GetFoldersAsync()).ToList();
                return foldersObjects;
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);

                return null;
            }
        }

        /// <summary>
        /// Walks the tree depth-first: each file of the current folder is mapped to that
        /// StorageFolder, then every subfolder is visited recursively and its pairs are merged in.
        /// The result is a flat map from StorageFile keys to the folder that directly holds each
        /// file, filtered by the same extension rule as GetFilesByExtensionAsync. This method has
        /// no catch of its own, so an unresolvable directoryPath throws to the caller.
        /// </summary>
        public async Task<Dictionary<object, object>> GetFilesWithFolders(string directoryPath, string[] fileExtensions = null)
        {
            Dictionary<object, object> resultsDictionary = new Dictionary<object, object>();

            StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(directoryPath);

            var files = await GetFilesByExtensionAsync(directoryPath, fileExtensions);
            foreach (StorageFile file in files)
            {
                resultsDictionary.Add(file, folder);
            }

            var folders = await GetFoldersAsync(directoryPath);

            foreach(StorageFolder f in folders)
            {
                var resDictForFolder = await GetFilesWithFolders(f.Path, fileExtensions);

                foreach(var element in resDictForFolder)
                {
                    resultsDictionary.Add(element.Key, element.Value);
                }
            }

            return resultsDictionary;
        }

        #endregion

        #region UWP SPECIFIC

        /// <summary>
        /// Returns the StorageFile typed as object, or null when the folder cannot be opened or the
        /// file is absent; the delete methods rely on this null to confirm that a file is gone.
        /// </summary>
        public async Task<object> GetFileByNameAsync(string folderPath, string fileName)
        {
            try
            {
                Windows.Storage.StorageFolder documentsFolder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(folderPath);

                return await documentsFolder.GetFileAsync(fileName);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

                return null;
            }
        }

        public object GetFileByName(string folderPath, string fileName)
        {
            try
            {
                // Blocks on both storage operations through Result for callers that cannot await;
                // a failure surfaces wrapped in AggregateException, which the catch turns into
                // null just like the async version.
                return Windows.Storage.StorageFolder.GetFolderFromPathAsync(folderPath).AsTask().Result.GetFileAsync(fileName).AsTask().Result;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

                return null;
            }
        }

        /// <summary>
        /// Extensions are compared case-insensitively against StorageFile.FileType, which includes
        /// the leading dot, so entries must be written as ".mp3" rather than "mp3". A null or empty
        /// array returns every file directly in the folder, without descending into subfolders.
        /// </summary>
        public async Task<IEnumerable<object>> GetFilesByExtensionAsync(string folderPath, string[] fileExtensions = null)
        {
            try
            {
                Windows.Storage.StorageFolder documentsFolder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(folderPath);
                var filesInFolder = await documentsFolder.GetFilesAsync();

                if (fileExtensions != null && fileExtensions.Any())
                {
                    List<object> results = new List<object>();
                    foreach (var f in filesInFolder)
                    {
                        // A file is added once for each matching entry, so listing the same
                        // extension twice returns that file twice.
                        foreach (var ext in fileExtensions)
                        {
                            if (f.FileType.Equals(ext, StringComparison.OrdinalIgnoreCase))
                                results.Add(f);
                        }
                    }

                    return results;
                }
                else
                    return filesInFolder;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

                return null;
            }
        }

        /// <summary>
        /// Resolves the folder and then the named file inside it; a missing folder, a missing file
        /// or a failed conversion all end as null.
        /// </summary>
        public async Task<CrossFileInfo> GetCrossFileByNameAsync(string folderPath, string fileName)
        {
            try
            {
                Windows.Storage.StorageFolder documentsFolder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(folderPath);

                StorageFile file = await documentsFolder.GetFileAsync(fileName);

                return await ConvertToCrossFileInfoAsync(file);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

                return null;
            }
        }

        //UWPクラスのインスタンスから、ファイル情報を取得する。
        public async Task<CrossFileInfo> GetCrossFileByNameAsync(string fullFilePath)
        {
            try
            {
                // The file is resolved straight from its full path, so no directory and name split
                // is needed here.
                StorageFile file = await StorageFile.GetFileFromPathAsync(fullFilePath);

                return await ConvertToCrossFileInfoAsync(file);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

                return null;
            }
        }

        public async Task<IEnumerable<CrossFileInfo>> GetCrossFilesByExtensionAsync(string folderPath, string[] fileExtensions = null)
        {
            try
            {
                StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(folderPath);

                var filesRes = await folder.GetFilesAsync();

                // Files whose type matches no listed extension are skipped before conversion, so
                // no read stream is opened for them.
                List<CrossFileInfo> IFilesInfo = new List<CrossFileInfo>();

                foreach (StorageFile file in filesRes)
                {
                    // Filtering applies only when fileExtensions holds at least one entry; then a
                    // file is kept when any entry equals its FileType, ignoring case.
                    if (fileExtensions != null && fileExtensions.Any() && !fileExtensions.Any(ext => file.FileType.Equals(ext, StringComparison.OrdinalIgnoreCase)))
                        continue;
                    var file2 = await ConvertToCrossFileInfoAsync(file);
                    IFilesInfo.Add(file2);
                }

                // This second pass tests the converted CrossFileInfo.Extension rather than
                // FileType. It adds an item once per matching entry, so duplicate extensions in
                // the array duplicate results here as well.
                if (fileExtensions != null && fileExtensions.Any())
                {
                    List<CrossFileInfo> results = new List<CrossFileInfo>();

                    foreach (var f in IFilesInfo)
                    {
                        foreach (var ext in fileExtensions)
                        {
                            if (f.Extension.Equals(ext, StringComparison.OrdinalIgnoreCase))
                                results.Add(f);
                        }
                    }

                    return results;
                }
                else
                    return IFilesInfo;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

                return null;
            }
        }

        /// <summary>
        /// Takes object so values returned by other members can be passed straight back; anything
        /// that is not a StorageFile yields null. The CrossFileInfo receives the path, the creation
        /// date, a size of 0, an open read stream and the media properties. The stream is opened
        /// here and is not closed by this method.
        /// </summary>
        public async Task<CrossFileInfo> ConvertToCrossFileInfoAsync(object file)
        {
            StorageFile f = file as StorageFile;


            try
            {
                if (f != null)
                {
                    // The read stream is awaited before the properties are read.
                    // GetCrossFilePropertiesByStorageFile catches its own errors, so a failure
                    // while opening the stream is what lands in the catch below and gives null.
                    CrossFileInfo resultInfo = new CrossFileInfo(f.Path, f.DateCreated, 0L, await f.OpenStreamForReadAsync(), await GetCrossFilePropertiesByStorageFile(f));

                    return resultInfo;
                }
            }
            catch(Exception e)
            {
                Debug.WriteLine(e.Message);
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Picks the property set from ContentType by substring. For example, "audio/mpeg" contains
        /// "audio" and yields title, artist and duration; a "video" type yields bitrate, height,
        /// width and duration; an "image" type yields width and height. Any other content type, a
        /// null file or a failed read returns null, so a CrossFileInfo can carry null properties.
        /// </summary>
        private async Task<CrossFileProperties> GetCrossFilePropertiesByStorageFile(Windows.Storage.StorageFile file)
        {
            CrossFileProperties resultProperties = null;

            try
            {
                if (file != null)
                {
                    if(file.ContentType.Contains("audio"))
                    {
                        var musicProperties = await file.Properties.GetMusicPropertiesAsync();

                        if (musicProperties != null)
                        {
                            resultProperties = new CrossMusicFileProperties(musicProperties.Title, musicProperties.Artist, musicProperties.Duration);
                        }
                    }
                    else if(file.ContentType.Contains("video"))
                    {
                        var videoProperties = await file.Properties.GetVideoPropertiesAsync();

                        if (videoProperties != null)
                        {
                            resultProperties = new CrossVideoFileProperties(videoProperties.Bitrate, videoProperties.Height, videoProperties.Width, videoProperties.Duration);
                        }
                    }
                    else if(file.ContentType.Contains("image"))
                    {                        
                        var imageProperties = await file.Properties.GetImagePropertiesAsync();

                        if (imageProperties != null)
                        {
                            resultProperties = new CrossImageFileProperties(imageProperties.Width, imageProperties.Height);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Debug.WriteLine(e.Message);
            }

            return resultProperties;
        }

        /// <summary>
        /// Copies synchronously with System.IO: every file below sourceFolderPath, at any depth, is
        /// copied to the same relative place under destinationFolderPath. Only files are
        /// enumerated, so empty folders are not recreated.
        /// </summary>
        public void CopyFolderTo(string sourceFolderPath, string destinationFolderPath, string exceptThisFolder)
        {
            if (!Directory.Exists(sourceFolderPath))
            {
                Console.WriteLine("Source folder does not exist.");
                return;
            }

            Directory.CreateDirectory(destinationFolderPath);

            foreach (var file in Directory.GetFiles(sourceFolderPath, "*", SearchOption.AllDirectories))
            {
                // The relative path is the text after the source prefix, with leading separators
                // trimmed; for source "C:\src" and file "C:\src\cache\x.bin" it is "cache\x.bin".
                string relativePath = file.Substring(sourceFolderPath.Length).TrimStart(Path.DirectorySeparatorChar);

                string destinationPath = Path.Combine(destinationFolderPath, relativePath);

                // The exclusion matches a leading path segment of the relative path. With
                // exceptThisFolder "cache" the file "cache\x.bin" is skipped, while "cached\y.bin"
                // and a top-level file named "cache" are still copied.
                if (!string.IsNullOrEmpty(exceptThisFolder) && relativePath.StartsWith(exceptThisFolder + Path.DirectorySeparatorChar))
                    continue;

                string destinationDir = Path.GetDirectoryName(destinationPath);
                if (!Directory.Exists(destinationDir))
                {
                    Directory.CreateDirectory(destinationDir);
                }

                try
                {
                    // File.Copy without overwrite throws when the destination already exists. That
                    // error and any other copy error are swallowed, so existing files stay
                    // untouched and the remaining files are still copied.
                    File.Copy(file, destinationPath);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Resolves the named file and delegates; if the lookup gives null, the object overload
        /// sees neither a CrossFileInfo nor a StorageFile and returns false.
        /// </summary>
        public async Task<bool> CopyFileToAsync(string sourceDirectoryPath, string sourceFileName, string destinationDirectoryPath)
        {
            try
            {
                var file = await GetFileByNameAsync(sourceDirectoryPath, sourceFileName);

                return await CopyFileToAsync(file, destinationDirectoryPath);
            }
            catch(Exception e)
            {
                Debug.WriteLine("UWP FolderManager EXCEPTION in \"CopyToAsync(string sourceFileName, string sourceFolderPath, string destinationFolder)\": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Accepts either a StorageFile or a CrossFileInfo; a CrossFileInfo is first re-resolved
        /// from its DirectoryPath and Name, so the copy always runs on a StorageFile.
        /// </summary>
        public async Task<bool> CopyFileToAsync(object file, string destinationDirectoryPath)
        {
            try
            {
                if (file is CrossFileInfo)
                {
                    CrossFileInfo f = file as CrossFileInfo;

                    file = await GetFileByNameAsync(f.DirectoryPath, f.Name) as StorageFile;
                }

                if (file is StorageFile)
                {
                    StorageFile f = file as StorageFile;

                    StorageFolder destinationDir = await StorageFolder.GetFolderFromPathAsync(destinationDirectoryPath);

                    string directory = await GetFileDirectoryPathAsync(f.Path);

                    // ReplaceExisting overwrites a same-named file in the destination, and the
                    // copy keeps the source file's name.
                    StorageFile coolFile = await f.CopyAsync(destinationDir, f.Name, NameCollisionOption.ReplaceExisting);

                    if (coolFile != null)
                        return true;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("UWP FolderManager EXCEPTION in \"CopyToAsync(object file, string destinationFolder)\": " + e.Message);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Blocking counterpart of DeleteFileAsync(object). A CrossFileInfo is resolved to its
        /// StorageFile and the file is deleted. Success is then confirmed by looking the file up
        /// again, where a null lookup means it is gone.
        /// </summary>
        public bool DeleteFile(object file)
        {
            bool isDeleted = false;

            try
            {
                if (file is CrossFileInfo)
                {
                    CrossFileInfo f = file as CrossFileInfo;

                    file = GetFileByName(f.DirectoryPath, f.Name) as StorageFile;
                }

                if (file is StorageFile)
                {
                    StorageFile f = file as StorageFile;

                    // DeleteAsync is waited on here, so the existence check below runs after the
                    // deletion finishes.
                    f.DeleteAsync().AsTask().Wait();

                    // The directory comes from splitting f.Path, so the same name is looked up
                    // again in the same folder it was deleted from.
                    string directory = GetFileDirectoryPathAsync(f.Path).Result;

                    if (GetFileByName(directory, f.Name) == null)
                        isDeleted = true;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("UWP FolderManager EXCEPTION in \"DeleteFileAsync(object file)\": " + e.Message);
                isDeleted = false;
            }

            return isDeleted;
        }

        /// <summary>
        /// Splits the path into directory and name, then blocks on DeleteFileAsync(directoryPath,
        /// fileName); a path with no separator yields null parts and returns false without touching
        /// the disk.
        /// </summary>
        public bool DeleteFile(string filePath)
        {
            bool isDeleted = false;
            try
            {
                string directoryPath = GetFileDirectoryPathAsync(filePath).Result;
                string fileName = GetFileNameFromPathAsync(filePath).Result;

                if (!string.IsNullOrWhiteSpace(directoryPath) && !string.IsNullOrWhiteSpace(fileName))
                {
                    isDeleted = DeleteFileAsync(directoryPath, fileName).Result;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("UWP FolderManager EXCEPTION in \"DeleteFileAsync(string directoryPath, string fileName)\": " + e.Message);
                isDeleted = false;
            }

            return isDeleted;
        }

        /// <summary>
        /// Follows the same sequence as DeleteFile(object) but awaits each step; null or an object
        /// of any other type leaves the result false.
        /// </summary>
        public async Task<bool> DeleteFileAsync(object file)
        {
            bool isDeleted = false;

            try
            {
                if (file is CrossFileInfo)
                {
                    CrossFileInfo f = file as CrossFileInfo;

                    file = await GetFileByNameAsync(f.DirectoryPath, f.Name) as StorageFile;
                }

                if (file is StorageFile)
                {
                    StorageFile f = file as StorageFile;

                    await f.DeleteAsync();

                    string directory = await GetFileDirectoryPathAsync(f.Path);

                    if (await GetFileByNameAsync(directory, f.Name) == null)
                        isDeleted = true;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("UWP FolderManager EXCEPTION in \"DeleteFileAsync(object file)\": " + e.Message);
                isDeleted = false;
            }

            return isDeleted;
        }

        /// <summary>
        /// A file that cannot be found returns false, so deleting an absent file is reported as
        /// failure rather than success.
        /// </summary>
        public async Task<bool> DeleteFileAsync(string directoryPath, string fileName)
        {
            bool isDeleted = false;
            try
            {
                var res = await GetFileByNameAsync(directoryPath, fileName);

                if (res != null)
                {
                    isDeleted = await DeleteFileAsync(res);
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("UWP FolderManager EXCEPTION in \"DeleteFileAsync(string directoryPath, string fileName)\": " + e.Message);
                isDeleted = false;
            }

            return isDeleted;
        }

        public async Task<bool> DeleteFileAsync(string filePath)
        {
            bool isDeleted = false;
            try
            {
                // Both parts come from the separator-splitting helpers; for example "C:\a\b.txt"
                // gives "C:\a" and "b.txt", while a bare name with no separator gives null and the
                // delete is skipped.
                string directoryPath = await GetFileDirectoryPathAsync(filePath);
                string fileName = await GetFileNameFromPathAsync(filePath);

                if(!string.IsNullOrWhiteSpace(directoryPath) && !string.IsNullOrWhiteSpace(fileName))
                {
                    isDeleted = await DeleteFileAsync(directoryPath, fileName);
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("UWP FolderManager EXCEPTION in \"DeleteFileAsync(string directoryPath, string fileName)\": " + e.Message);
                isDeleted = false;
            }

            return isDeleted;
        }

        /// <summary>
        /// Opens an existing file for writing. If resolving the path throws for any reason, the
        /// file is created in the parent folder with ReplaceExisting and that one is opened
        /// instead. Errors in this fallback are not caught and reach the caller, and the returned
        /// stream is left open for the caller.
        /// </summary>
        public async Task<Stream> OpenStreamForWrite(string fullfilePath)
        {
            StorageFile file = null;

            try
            {
                file = await StorageFile.GetFileFromPathAsync(fullfilePath);
            }
            catch (Exception)
            {
                StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(Path.GetDirectoryName(fullfilePath));

                file = await folder.CreateFileAsync(Path.GetFileName(fullfilePath), CreationCollisionOption.ReplaceExisting);
            }

            Stream stream = await file.OpenStreamForWriteAsync();

            return stream;
        }

        /// <summary>
        /// Splits on backslashes when any are present, otherwise on forward slashes, then cuts the
        /// last segment plus one separator off the end. For "C:\a\b.txt" the last segment "b.txt"
        /// has length 5, so the result is the first 10 - 5 - 1 = 4 characters, "C:\a". Blank input,
        /// or a path containing no separator, returns null.
        /// </summary>
        public async Task<string> GetFileDirectoryPathAsync(string filePath)
        {
            try
            {
                string result = null;

                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    string[] splittedPath = null;

                    if (filePath.Contains("\\"))
                        splittedPath = filePath.Split('\\');
                    else if (filePath.Contains("/"))
                        splittedPath = filePath.Split('/');

                    if (splittedPath != null && splittedPath != null && splittedPath.Length > 0)
                    {
                        int arrayLenght = splittedPath.Length;
                        string name = splittedPath[arrayLenght - 1];

                        int lenght = name.Length;

                        result = filePath.Substring(0, filePath.Length - lenght - 1);
                    }
                }

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Chooses the separator the same way as GetFileDirectoryPathAsync and returns the last
        /// segment; a path ending in a separator gives an empty name, and a path with no separator
        /// gives null.
        /// </summary>
        public async Task<string> GetFileNameFromPathAsync(string filePath)
        {
            try
            {
                string result = null;

                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    string[] splittedPath = null;

                    if (filePath.Contains("\\"))
                        splittedPath = filePath.Split('\\');
                    else if (filePath.Contains("/"))
                        splittedPath = filePath.Split('/');

                    if (splittedPath != null && splittedPath != null && splittedPath.Length > 0)
                    {
                        int arrayLenght = splittedPath.Length;
                        result = splittedPath[arrayLenght - 1];
                    }
                }

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Each base path is the user's special folder plus "Matrix", such as Documents\Matrix. The
        /// Profiles getters below add one more "Profiles" segment, as in Documents\Matrix\Profiles.
        /// These only build strings and do not create the folders.
        /// </summary>
        public string GetDocumentsMatrixFolderPath()
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Matrix");
        public string GetPicturesMatrixFolderPath()
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Matrix");
        public string GetMusicMatrixFolderPath()
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "Matrix");
        public string GetVideosMatrixFolderPath()
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "Matrix");

        public string GetDocumentsMatrixProfilesFolderPath()
            => Path.Combine(this.GetDocumentsMatrixFolderPath(), "Profiles");
        public string GetPicturesMatrixProfilesFolderPath()
            => Path.Combine(this.GetPicturesMatrixFolderPath(), "Profiles");
        public string GetMusicMatrixProfilesFolderPath()
            => Path.Combine(this.GetMusicMatrixFolderPath(), "Profiles");
        public string GetVideosMatrixProfilesFolderPath()
            => Path.Combine(this.GetVideosMatrixFolderPath(), "Profiles");
    }
}
