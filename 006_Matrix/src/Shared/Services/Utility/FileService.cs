/*
 * Writes byte arrays to disk and extracts zip archives into the folder that holds the archive,
 * reporting progress along the way. Extraction runs as a thread-pool task. After the archive is
 * closed, the task deletes the zip, and for archives whose name contains "Dictionary" it also
 * deletes the .db-wal and .db-shm files named after the archive.
 */
using ICSharpCode.SharpZipLib.Zip;
using Matrix.Shared.Interfaces.Services.Utility;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Matrix.Shared.Services.Utility
{
    public class FileService : IFileService
    {
        public void SaveFile(string path, byte[] data)
        {
            // Ensure the directory exists before creating the file
            string directoryPath = Path.GetDirectoryName(path);
            // GetDirectoryName gives an empty result for a bare file name such as "data.bin"; in
            // that case nothing is created and the file is written relative to the current
            // directory.
            if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // Open the file stream in Create mode to overwrite the file if it already exists
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // Write the byte data to the file
                fs.Write(data, 0, data.Length);
            }
        }

        public Task UnZipFileInItsFolder(string zipFileName, string destinationPath, Action<float> progressHandler)
        {
            // destinationPath is the zip's full path and zipFileName is its name, so removing the
            // name leaves the folder: "/files/Dictionary_it.zip" minus "Dictionary_it.zip" gives
            // "/files/".
            string folder = destinationPath.Replace(zipFileName, "");
            return Task.Run(() =>
            {
                // The archive is opened here only to count its entries for the progress formula;
                // FastZip below opens the same path again to do the extraction.
                using (ZipFile zip = new ZipFile(destinationPath, null))
                {
                    int totalFiles = (int)zip.Count;
                    int filesCompleted = 0;

                    FastZipEvents fastZipEvents = new FastZipEvents();
                    if (progressHandler != null)
                    {
                        fastZipEvents.Progress = (sender, e) =>
                        {
                            // The finished files' full hundreds are added to the current file's
                            // percent and averaged over all entries: with 4 entries, one finished
                            // and the second at 50, the result is (100 + 50) / 4 = 37.5.
                            float percentComplete = (filesCompleted * 100 + e.PercentComplete) / totalFiles;
                            if (e.PercentComplete == 100) filesCompleted++;
                            progressHandler(percentComplete);
                        };
                    }

                    var fz = new FastZip(fastZipEvents);
                    fz.ExtractZip(destinationPath, folder, null);
                }
                // Runs after the using block has disposed the ZipFile, so that object no longer
                // holds the archive when it is deleted; any failure during cleanup is swallowed.
                removeOldTempFiles(zipFileName, destinationPath);
            });
        }

        private void removeOldTempFiles(string zipFileName, string destinationPath)
        {
            try
            {
                if (zipFileName.Contains("Dictionary"))
                {
                    string fileNameWithoutExt = Path.GetFileNameWithoutExtension(zipFileName);
                    string directory = Path.GetDirectoryName(destinationPath);

                    // Delete the .db-wal files named after the file
                    foreach (string walFile in Directory.GetFiles(directory, fileNameWithoutExt + ".db-wal"))
                    {
                        File.Delete(walFile);
                    }

                    // Delete the .db-shm files named after the file
                    foreach (string shmFile in Directory.GetFiles(directory, fileNameWithoutExt + ".db-shm"))
                    {
                        File.Delete(shmFile);
                    }
                }

                // Delete the zip file
                File.Delete(destinationPath);
            }
            catch (Exception ex)
            {

            }
        }
    }
}
