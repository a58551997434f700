/*
 * Packages a set folder from the app's local storage into a ".mtx" zip archive and restores such
 * archives into new local folders; the assembly attribute registers it as the Xamarin.Forms
 * dependency behind ISetManager. Export stages a copy under "StructureSetExport", zips it there
 * and, unless saving in local state, copies the archive to Documents\Matrix\Exports and then
 * deletes the staging items. Import reads archive bytes from a path or the file picker, derives
 * names from the file name, extracts into a fresh folder and renames the database files to that
 * folder's name. LocalStateFolder is shared state: export always sets it, import only when it is
 * still null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.UWP;
using System.IO;
using System.IO.Compression;
using Windows.Storage;
using Plugin.FilePicker;

[assembly: Xamarin.Forms.Dependency(typeof(SetManager))]
namespace Matrix.UWP
{
    public class SetManager : ISetManager
    {
        private StorageFolder LocalStateFolder { get; set; }

        /// <summary>
        /// Returns true once every step finishes and false if any throws. The archive name joins
        /// the two arguments, so structure "Beam" and set "Set1" give "Beam_Set1.mtx".
        /// </summary>
        public async Task<bool> StructureSetZipInMtx(string setName, string structureName, bool saveInLocalState = false)
        {
            try
            {
                LocalStateFolder = await StorageFolder.GetFolderFromPathAsync(AppViewModel.Folder);
                var file = structureName + "_" + setName;
                StorageFolder exportFolder = await LocalStateFolder.CreateFolderAsync("StructureSetExport", CreationCollisionOption.OpenIfExists);
                StorageFolder exportMtxFolder = await exportFolder.CreateFolderAsync(file, CreationCollisionOption.OpenIfExists);
                // Opens or creates the Matrix\Exports folder under Documents, even when
                // saveInLocalState is true and it goes unused.
                var exportedInFolderMatrix = await (await StorageFolder.GetFolderFromPathAsync(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)))
                            .CreateFolderAsync(Path.Combine("Matrix", "Exports"), CreationCollisionOption.OpenIfExists);
                StorageFolder setFolder = await LocalStateFolder.GetFolderAsync(setName);

                if (!saveInLocalState)
                {
                    // The set is copied into the staging folder first, and that copy is what gets
                    // zipped.
                    DirectoryInfo source = new DirectoryInfo(setFolder.Path);
                    DirectoryInfo target = new DirectoryInfo(exportMtxFolder.Path);

                    // copy folder and all dbs in the folder
                    CopyAll(source, target);
                    if (exportMtxFolder != null)
                    {
                        // Passing false for includeBaseDirectory puts the folder's contents at the
                        // archive root rather than inside a top-level folder.
                        ZipFile.CreateFromDirectory(exportMtxFolder.Path, Path.Combine(exportFolder.Path, file + ".mtx"), CompressionLevel.Optimal, false);
                    }
                }
                else
                {
                    try
                    {
                        if (setFolder != null)
                        {
                            // Zips the set folder directly. ZipFile.CreateFromDirectory throws if
                            // the destination already exists, which sends control to the fallback
                            // below.
                            ZipFile.CreateFromDirectory(setFolder.Path, Path.Combine(exportFolder.Path, file + ".mtx"), CompressionLevel.Optimal, false);
                        }
                    }
                    catch (Exception e)
                    {
                        // Fallback: stage a copy, delete any existing archive, zip again from the
                        // staging folder, then remove the staging folder. If the archive is
                        // missing, GetFileAsync throws and the outer catch returns false.
                        DirectoryInfo source = new DirectoryInfo(setFolder.Path);
                        DirectoryInfo target = new DirectoryInfo(exportMtxFolder.Path);
                        CopyAll(source, target);
                        if (exportMtxFolder != null)
                        {
                            var fileToDelete = await exportFolder.GetFileAsync(file + ".mtx");
                            if (fileToDelete != null)
                            {
                                await fileToDelete.DeleteAsync();
                            }
                            ZipFile.CreateFromDirectory(exportMtxFolder.Path, Path.Combine(exportFolder.Path, file + ".mtx"), CompressionLevel.Optimal, false);
                        }
                        await exportMtxFolder.DeleteAsync();
                    }
                }

                if (!saveInLocalState)
                {
                    // The whole archive is read into memory and written to Exports, where
                    // ReplaceExisting overwrites any earlier export with the same name.
                    var data = File.ReadAllBytes(Path.Combine(exportFolder.Path, file + ".mtx"));
                    var storageFile = await exportedInFolderMatrix.CreateFileAsync(file + ".mtx", CreationCollisionOption.ReplaceExisting);

                    // The lambda passed to ContinueWith is async, so this await ends when the
                    // lambda reaches its first await. The staging folder and archive may still be
                    // in the middle of deletion after true is returned, and errors from those
                    // deletions never reach the catch below.
                    await WriteDataToFileAsync(storageFile, data).ContinueWith(async (Task n) =>
                    {
                        await exportMtxFolder.DeleteAsync();
                        var exportedFile = await exportFolder.GetFileAsync(file + ".mtx");
                        await exportedFile.DeleteAsync();
                    });
                }

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Failures are swallowed. A name without "_Set" returns empty names plus an error message,
        /// and any exception returns the three empty strings.
        /// </summary>
        public async Task<StructureSetDBData> StructureSetUnzipFromMtx(string structureNameAndDBSetPath)
        {
            StructureSetDBData db = new StructureSetDBData(string.Empty, string.Empty, string.Empty);
            try
            {
                string setName = string.Empty;
                if (LocalStateFolder == null)
                {
                    LocalStateFolder = await StorageFolder.GetFolderFromPathAsync(AppViewModel.Folder);
                }

                byte[] dataArray = new byte[] { };
                // A given path is read straight from disk. A null path opens the picker, filtered
                // to ".mtx".
                if (structureNameAndDBSetPath != null)
                {

                    StorageFile file = await StorageFile.GetFileFromPathAsync(structureNameAndDBSetPath);

                    using (Stream stream = await file.OpenStreamForReadAsync())
                    {
                        // Reads the whole stream with a single call into a buffer sized to the
                        // stream's length.
                        var bytes = new byte[(int)stream.Length];
                        stream.Read(bytes, 0, (int)stream.Length);
                        dataArray = bytes;
                    }
                    setName = file.Name;

                    file = null;
                }
                else
                {
                    var fileData = await CrossFilePicker.Current.PickFile(new string[] { ".mtx" });
                    if (fileData != null)
                    {
                        setName = fileData.FileName;
                        dataArray = fileData.DataArray;
                    }
                }

                // If the picker is cancelled, setName stays empty and not null. IndexOf then
                // returns -1, so the error result is returned.
                if (setName != null)
                {
                    // Removes ".mtx" wherever it occurs in the name, not just at the end.
                    var setFileName = setName.Replace(".mtx", "");

                    string path = string.Empty;
                    string structureName = "";
                    string specialCharacter = "_Set";
                    // For "Beam_Set1", index is 4. structureName becomes "Set1", the text after
                    // the underscore, and path becomes "Beam".
                    int index = setFileName.IndexOf(specialCharacter);
                    if (index != -1)
                    {
                        structureName = setFileName.Substring(index + 1);
                        path = setFileName.Substring(0, index);

                    }
                    else
                    {
                        db = new StructureSetDBData(string.Empty, string.Empty, "error in StructureName. Do not use _ ");
                        return db;
                    }
                    // GenerateUniqueName adds a suffix when a folder with this name already
                    // exists. For that reason, later steps use folder.Name rather than
                    // structureName.
                    StorageFolder folder = await LocalStateFolder.CreateFolderAsync(structureName, CreationCollisionOption.GenerateUniqueName);
                    // rename folder to replace " " with "_" to fix error when opening db
                    while (folder.Name.Contains(" "))
                    {
                        // Each rename may itself be resolved to another unique name, so the loop
                        // runs until the name has no spaces left.
                        await folder.RenameAsync(folder.Name.Replace(" ", "_"), NameCollisionOption.GenerateUniqueName);
                    }
                    // The archive bytes are written inside the target folder, extracted in place
                    // and then deleted, so only the extracted contents remain.
                    var storageFile = await folder.CreateFileAsync(folder + ".mtx", CreationCollisionOption.ReplaceExisting);

                    await WriteDataToFileAsync(storageFile, dataArray);
                    if (storageFile != null)
                    {
                        // Extraction overwrites existing files. The helper shows an alert and
                        // rethrows, so a bad archive ends in the outer catch.
                        ZipExtractToDirectory(storageFile.Path, folder.Path);
                    }

                    await storageFile.DeleteAsync();
                    // The archive must contain a Database folder holding "<structureName>.db".
                    // Otherwise GetFolderAsync or GetFileAsync throws, and the empty result is
                    // returned.
                    StorageFolder folderDB = await folder.GetFolderAsync("Database");
                    // change name of db from default if we need to rename
                    StorageFile dbFile = await folderDB.GetFileAsync(structureName + ".db");

                    StorageFile dbEncryptedFile = null;
                    // The ".db.cry" file is optional. File.Exists is checked first because
                    // GetFileAsync would throw on a missing file.
                    if (File.Exists(Path.Combine(folder.Path, "Database", structureName + ".db.cry")))
                    {
                        dbEncryptedFile = await folderDB.GetFileAsync(structureName + ".db.cry");

                    }
                    if (dbFile != null)
                    {
                        // Renames the database to match the folder name, e.g. "Set1.db" becomes
                        // "Set1_(2).db" when a suffix was added. The rename is skipped if a file
                        // with that name is already there.
                        if(!File.Exists(Path.Combine(folder.Path, "Database", folder.Name + ".db")))
                            await dbFile.RenameAsync(folder.Name + ".db");
                    }
                    if (dbEncryptedFile != null)
                    {
                        if (!File.Exists(Path.Combine(folder.Path, "Database", folder.Name + ".db.cry")))
                            await dbEncryptedFile.RenameAsync(folder.Name + ".db.cry");
                    }

                    // The caller receives the name parsed from the file, the final folder name and
                    // the prefix before "_Set".
                    db = new StructureSetDBData(structureName, folder.Name, path);
                    path = null;
                    structureName = null; specialCharacter = null; folder = null; storageFile = null; folderDB = null; dbFile = null;

                }
                setName = null; dataArray = null;
            }
            catch (Exception e)
            {
            }
            return db;
        }


        /// <summary>
        /// Extracts with overwrite enabled. On failure it queues an alert on the UI thread and
        /// rethrows without waiting for the alert.
        /// </summary>
        public void ZipExtractToDirectory(string sourcepath, string outpath)
        {
            try
            {
                ZipFile.ExtractToDirectory(sourcepath, outpath, true);

            }
            catch (Exception e)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    await Matrix.MainPage.DisplayAlert("Error", "ExtractToDirectory " + e.Message, "ok");
                });
                throw e;
            }
        }

        /// <summary>
        /// Recursively merges source into target, creating directories as needed and overwriting
        /// files that share a name. Files already in target that are absent from source are left in
        /// place.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            Directory.CreateDirectory(target.FullName);

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir =
                    target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        /// <summary>
        /// Writes the bytes from the start of the file. The callers create the file with
        /// ReplaceExisting, so it starts out empty.
        /// </summary>
        public async Task WriteDataToFileAsync(StorageFile file, byte[] data)
        {
            using (Stream stream = await file.OpenStreamForWriteAsync())
            {
                await stream.WriteAsync(data, 0, data.Length);
            }
        }
    }
}
