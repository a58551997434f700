/*
 * Imports a user profile from a file and downloads a culture-specific dialog file over HTTP into
 * the app folder. Import reads the file through the platform folder manager and passes its bytes
 * to the import service. For a returned user it creates profile and media folders, then names the
 * user and saves it through the repository. The download builds a file name from the current
 * culture, streams the body to disk and reports whole-number percentages when the length is known.
 * Errors during import or download come back as null or an empty string.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Resources;
using System.Reflection;

using Xamarin.Forms;

using Matrix.Helpers;
using Matrix.Shared.Extensions;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.DataAccess;

namespace Matrix.Shared.Services
{
	class UpdateUserService : IUpdateUserService
	{
		private const string BLOB_BASE_URL = "https://filestorage.example/aac-files/";
		private readonly HttpClient httpClient;

		public ResourceManager ResourceManager { get; set; }

		IEntityImportService	entityImportService { get; }
		INavigationService		navigationService	{ get; }
		IGenericRepository<User> userRepository		{ get;}

		public UpdateUserService(IEntityImportService entityImportService, INavigationService navigationService, IGenericRepository<User> userRepository)
		{
			this.entityImportService = entityImportService;
			this.navigationService = navigationService;
			this.userRepository = userRepository;

			ResourceManager = new ResourceManager("Matrix.Resources.Resource", typeof(TranslateExtension).GetTypeInfo().Assembly);
			httpClient = new HttpClient();
			// One client is reused for every download, with a long timeout so large files can
			// finish.
			httpClient.Timeout = TimeSpan.FromMinutes(30);
		}

		public async Task<User> TryToImportUser(string userFilePath)
		{
			User resultingUser = null;

			// A null or empty path skips the import, so the method returns null without touching
			// the repository.
			if (!string.IsNullOrEmpty(userFilePath))
				resultingUser = await importUserFromPath(userFilePath);

			if (resultingUser != null)
			{
				// For example, a path ending in Alice.umtx gives the name "New Alice", which is
				// then saved under the user's ID.
				resultingUser.Name = "New " + Path.GetFileNameWithoutExtension(userFilePath);
				await userRepository.UpdateAsync(resultingUser.ID, resultingUser);
			}

			return resultingUser;
		}

		/// <summary>
		/// Downloads a .umtx dialog file for the current culture from the Blob Storage, placing it in the app folder
		/// </summary>
		/// <returns> The path of the downloaded file, or an empty string on failure </returns>
		public async Task<string> DownloadNewDialogUserFromHTTP(IProgress<float> httpProgress)
		{
			try
			{
				CultureInfo ci = CultureInfo.CurrentCulture;
				// For example, a culture whose three-letter Windows language name is ENU gives
				// Dialog_ENU, so the file becomes Dialog_ENU.umtx.
				string resultResourceName = "Dialog_" + CultureInfo.CurrentCulture.ThreeLetterWindowsLanguageName.ToUpper();

				// This relative path is appended to BLOB_BASE_URL before the request is made.
				string sourcePath = "Resources/Users-umtx/" + resultResourceName + ".umtx";
				string destinationPath = Path.Combine(AppViewModel.Folder, resultResourceName + ".umtx");
				if (await DownloadFromBlobStorage(sourcePath, destinationPath, httpProgress))
					return destinationPath;
				else
					return string.Empty;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		private async Task<bool> DownloadFromBlobStorage(string sourcePath, string destinationPath, IProgress<float> progress = null)
		{
			try
			{
				string directoryPath = Path.GetDirectoryName(destinationPath);
				if (!Directory.Exists(directoryPath))
					Directory.CreateDirectory(directoryPath);

				string fullSourceUri = Matrix.Shared.Services.Utility.FileDownloader.OnFileServer(BLOB_BASE_URL + sourcePath);
				// ResponseHeadersRead returns once the headers arrive, so the body is streamed in
				// chunks instead of being buffered whole.
				using (var response = await httpClient.GetAsync(fullSourceUri, HttpCompletionOption.ResponseHeadersRead))
				{
					response.EnsureSuccessStatusCode();

					// A missing Content-Length becomes -1, which turns progress reporting off
					// while the download still goes ahead.
					long totalBytes = response.Content.Headers.ContentLength ?? -1L;
					bool canReportProgress = totalBytes != -1 && progress != null;

					using (var contentStream = await response.Content.ReadAsStreamAsync())
					using (var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
					{
						long totalRead = 0L;
						byte[] buffer = new byte[8192];
						bool isMoreToRead = true;

						// Chunks of up to 8192 bytes are copied until a read returns zero, which
						// marks the end of the body.
						do
						{
							int read = await contentStream.ReadAsync(buffer, 0, buffer.Length);
							if (read == 0)
							{
								isMoreToRead = false;
							}
							else
							{
								await fileStream.WriteAsync(buffer, 0, read);

								totalRead += read;
								if (canReportProgress)
								{
									// The division is done on longs before the conversion to
									// float, so values are truncated to whole percentages; for
									// example, 1000 of 3000 bytes reports 33.
									float percentage = (totalRead * 100) / totalBytes;
									progress.Report(percentage);
								}
							}
						} while (isMoreToRead);
					}
				}

				return true;
			}
			catch (HttpRequestException)
			{
				// A non-success status also lands here, because EnsureSuccessStatusCode throws
				// HttpRequestException.
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// If Import throws, will return null, otherwise User
		/// </summary>
		private async Task<User> importUserFromPath(string destinationPath)
		{
			User result = null;
			try
			{
				IFolderManager folderManager = DependencyService.Get<IFolderManager>();
				CrossFileInfo platformFile = await folderManager.GetCrossFileByNameAsync(destinationPath);

				// The whole file is read into memory before the import service parses it.
				byte[] platformFileByteArray = platformFile.FileStream.ToByteArray();
				Matrix.Shared.Models.User newUser = await entityImportService.ImportUserFromByteArray(platformFileByteArray, destinationPath);
				if (newUser != null)
				{
					newUser.Name = "New " + Path.GetFileNameWithoutExtension(destinationPath);
					// The profile folder is keyed by the user's ID, and a CustomSymbols subfolder
					// is created inside it.
					UtilityMethods.CreateProfileFolder(newUser.ID);
					UtilityMethods.CreateProfileFolder(System.IO.Path.Combine(newUser.ID, "CustomSymbols")); //store resources inside the profile folder

					// Create custom local folder for file export and import
					await folderManager.CreateFolderAsync(folderManager.GetDocumentsMatrixProfilesFolderPath(), newUser.Name);
					await folderManager.CreateFolderAsync(folderManager.GetPicturesMatrixProfilesFolderPath(), newUser.Name);
					await folderManager.CreateFolderAsync(folderManager.GetVideosMatrixProfilesFolderPath(), newUser.Name);
					await folderManager.CreateFolderAsync(folderManager.GetMusicMatrixProfilesFolderPath(), newUser.Name);
				}

				// Stays null when the import service returns null or when any step above throws.
				result = newUser;
			}
			catch (Exception)
			{
			}

			return result;
		}
	}
}
