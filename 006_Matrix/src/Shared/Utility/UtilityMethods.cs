/*
 * Creates folders in PCLStorage local storage or under the profiles folder, and copies files and
 * directory trees into local storage. DirectoryCopy walks a source tree, creates destination
 * folders through CreateFolder, and copies each file either with File.Copy or through FileCopy.
 * Destination paths are taken as relative to local storage. The copy helpers block on asynchronous
 * storage calls, so they run synchronously.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Matrix.Shared.ViewModels;
using PCLStorage;
using FileAccess = PCLStorage.FileAccess;

namespace Matrix.Shared.Utility
{
	public static class UtilityMethods
	{
		/// <summary>
		/// OpenIfExists returns the existing folder instead of failing when the name is already
		/// present.
		/// </summary>
		public static async Task<IFolder> CreateFolder(string FolderName)
		{
			var myfolder = await FileSystem.Current.LocalStorage.CreateFolderAsync(
				FolderName, CreationCollisionOption.OpenIfExists);
			return myfolder;

		}

		/// <summary>
		/// Rooted in AppViewModel.Folder rather than local storage, and an existing folder is left
		/// as it is.
		/// </summary>
		public static void CreateProfileFolder(string folderName)
		{
			System.IO.Directory.CreateDirectory(Path.Combine(AppViewModel.Folder, "Profiles", folderName));
		}

		/// <summary>
		/// For a\b, writes b.info inside that folder, holding the folder name in ASCII. Failures
		/// are ignored.
		/// </summary>
		private static void CreateFolderInfoFile(string FolderName)
		{
			try
			{
				File.WriteAllBytes(Path.Combine(PCLStorage.FileSystem.Current.LocalStorage.Path, FolderName, FolderName.Split('\\').Last() + ".info"),
				ASCIIEncoding.ASCII.GetBytes(FolderName));
			}
			catch { }

		}

		/// <summary>
		/// dest must be an existing folder relative to local storage. The copy keeps the source
		/// name and replaces any file with that name. Exceptions are swallowed, so a failed copy is
		/// silent.
		/// </summary>
		public static void FileCopy(string src, string dest)
		{
			try
			{
				IFile scrFile = FileSystem.Current.GetFileFromPathAsync(src).Result;
				string p = Path.Combine(FileSystem.Current.LocalStorage.Path, dest);
				IFile destFile = FileSystem.Current.GetFolderFromPathAsync(p).Result
					.CreateFileAsync(scrFile.Name, CreationCollisionOption.ReplaceExisting).Result;
				Stream fsrc = scrFile.OpenAsync(FileAccess.Read).Result;
				Stream fdest = destFile.OpenAsync(FileAccess.ReadAndWrite).Result;
				byte[] bytes = new byte[fsrc.Length];
				int length;
				while ((length = fsrc.Read(bytes, 0, bytes.Length)) != 0)
				{
					fdest.Write(bytes, 0, length);
				}

				fsrc.Dispose();
				fdest.Dispose();
			}
			catch { }

		}
		/// <summary>
		/// With createDir true, an existing destination throws. Recursive calls use the default
		/// createDir of true, so every subfolder must also be new.
		/// </summary>
		public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool createDir = true)
		{
        
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
			DirectoryInfo[] dirs = dir.GetDirectories();
			var dirSource = FileSystem.Current.GetFolderFromPathAsync(sourceDirName);

			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException(
					"Source directory does not exist or could not be found: "
					+ sourceDirName);
			}

			// If the destination directory does not exist, create it.
			if (createDir)
            {
                if (!Directory.Exists(Path.Combine(FileSystem.Current.LocalStorage.Path, destDirName)))
                {
                    // Wait so the folder exists before files are copied into it.
                    CreateFolder(destDirName).Wait();
                }
                else
                {
                    throw new Exception("Directory already exists");
                }
            }

			// Get the files in the directory and copy them to the new location.
			FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                try
                {
                    string temppath = Path.Combine(destDirName, file.Name);
                        // File.Copy fails when the target exists, while FileCopy overwrites. The
                        // catch means one failed file does not stop the rest.
                        if (file.Extension == ".db")
                        {
                            var fname = Path.Combine(FileSystem.Current.LocalStorage.Path, destDirName, file.Name );
                            File.Copy(file.FullName, fname);
                        }
                        else
                            FileCopy(file.FullName, destDirName);
                    }
                    catch { }
            }

			// If copying subdirectories, copy them and their contents to new location.
			if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    // A relative path such as Path.Combine("Backup", "Img") keeps nested folders
                    // under local storage.
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
		}



	}
}
