/*
 * Keeps the signed-in user's text documents in a list and tracks which one is current, as a
 * control helper built on IControlHelperBase. The list comes from a background scan of the user's
 * profile folder for document extensions, followed by SetAutoConfiguration(0). Plugin messages
 * trigger a refresh, paging, or deletion of the current document. Changing CurrentDocument records
 * it as the player's last selection, mirrors it into the base list item, and creates a
 * "_temp.docx" file named after it. It also deletes the previous document if its file name equals
 * LastNewDocName.
 */
#nullable enable

using Matrix.Shared.Plugins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Xamarin.Essentials;
using Xamarin.Forms;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;

namespace Matrix.View.Controls.IControls.DDocs
{
	public class TextDocumentsHelper : IControlHelperBase
	{
		private List<object>? _userDocuments;
		private dynamic? _currentDocument;
		private object? tempDocument;

		public List<object>? UserDocuments {
			get => _userDocuments;
			set {
				if (_userDocuments == value) return;
				_userDocuments = value;
				// Only the identical reference is ignored; any other value, null included, is also
				// pushed to the base ListFromUserSettings.
				ListFromUserSettings = value;
			}
		}

		public dynamic? CurrentDocument
		{
			get => _currentDocument;
			set {
				var oldValue = _currentDocument;
				// The player's last selection is updated before the equality check, so even
				// reassigning the same document updates it.
				AppViewModel.App.PlayerService!.LastFileSelected = value;
				
				// An equal value returns here, so no temp file is created and the previous
				// document is not checked for deletion.
				if (_currentDocument == value) return; 
				
				_currentDocument = value;
				CurrentUserSettingsListItem = value;
				// SetTempDocument is async void and not awaited, so TempDocument may still hold an
				// older file when the setter returns.
				SetTempDocument();
				OnCurrentDocumentChanged(oldValue, value);
			}
		}

		public object? TempDocument {
			get => tempDocument;
			set => tempDocument = value;
		}

		public string Start { get; set; }

		public string End { get; set; }

		private string lastNewDocName = "";
		public string LastNewDocName {
			get => lastNewDocName;
			set => lastNewDocName = value;
		}
		public IFolderManager? FolderManager { get; set; } = DependencyService.Get<IFolderManager>();
		
		public string LastSelectedTextColorHex { get; set; } = "FF000000";

		public TextDocumentsHelper()
		{
			
			ListItemContentType = "Matrix.View.Controls.IControls.DDocs.TextDocumentPreview.TextDocumentPreview";
			// The refresh is not awaited, so UserDocuments may still be null or empty when
			// construction returns.
			RefreshUserDocuments();
		}

        public override void UnsubscribeFromMessaging()
        {
			base.UnsubscribeFromMessaging();

			MessagingCenter.Unsubscribe<PluginBase, string>(this, "TextDocumentsManagement_RefreshTextDocuments");

			MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowNextTextDocuments");
			MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowPreviousTextDocuments");
			MessagingCenter.Unsubscribe<PluginBase, string>(this, "Documents_DeleteTextDocument");
		}

        public override void SubscribeToMessaging()
		{
			base.SubscribeToMessaging();
			MessagingCenter.Subscribe<PluginBase, string>(this, "TextDocumentsManagement_RefreshTextDocuments", (s, m) =>
			{
				RefreshUserDocuments();
			});

			MessagingCenter.Subscribe<PluginBase, string>(this, "ShowNextTextDocuments", (s, m) =>
			{
				// The message payload is handed unchanged to the base paging logic.
				base.NextItems(m);
			});
			MessagingCenter.Subscribe<PluginBase, string>(this, "ShowPreviousTextDocuments", (s, m) =>
			{
				base.PreviousItems(m);
			});

			MessagingCenter.Subscribe<PluginBase, string>(this, "Documents_DeleteTextDocument", (s, m) =>
			{
				// The payload is ignored; whatever document is current at that moment is deleted.
				DeleteDocument(CurrentDocument);
			});
		}

		public async Task GetUserDocuments()
		{
			await Task.Run(async () =>
			{				
				// The list is made non-null and emptied first, then replaced below by a fresh list
				// from the folder scan.
				UserDocuments = UserDocuments ?? new List<object>();
				UserDocuments.Clear();
				// Documents are looked up in a subfolder named after the current user inside the
				// profiles folder.
				string path = System.IO.Path.Combine(FolderManager!.GetDocumentsMatrixProfilesFolderPath(), CurrentStateService.CurrentUser!.Name);
				UserDocuments = (await FolderManager!.GetFilesByExtensionAsync(path, new string[] { ".doc", ".docx", ".html", ".rtf", ".txt", ".xml" })).ToList();
			});
		}
		private async Task RefreshUserDocuments()
		{
			await GetUserDocuments();
			SetAutoConfiguration(0);
		}
		
		public void SetCurrentDocument(object document)
		{
			// Only a document of the same runtime type as the current one is accepted; with no
			// current document (a new one being saved the first time) any document is.
			if (CurrentDocument == null || document.GetType() == CurrentDocument.GetType()) {
				CurrentDocument = document;	
			}
		}

		public void AssignTempDocumentToCurrentDocument()
		{
			CurrentDocument = TempDocument;
		}

		private async void SetTempDocument()
		{
			string name = getCurrentDocumentName();
			// Only a StorageFile yields a name, so any other document type gets no temp file.
			if (string.IsNullOrWhiteSpace(name)) return;

            // The temp file goes in the profiles folder itself, not the user's subfolder; a
            // document named "Report" gives "Report_temp.docx".
            TempDocument = await FolderManager.CreateFileAsync(FolderManager.GetDocumentsMatrixProfilesFolderPath(),  name + "_temp.docx");
		}

		private string getCurrentDocumentName()
		{
			string name = "";
			if (CurrentDocument is StorageFile storageFile)
			{
				name = storageFile.DisplayName;
			}

			return name;
		}

		public async Task<bool> DeleteDocument(object document)
		{
			bool res = false;
			// Documents of any other type are not deleted, and false is returned.
			if (document is CrossFileInfo crossFileInfo || document is StorageFile storageFile)
			{
				FolderManager ??= DependencyService.Get<IFolderManager>();
				res = await FolderManager.DeleteFileAsync(document);

				if (document == CurrentDocument)
				{
					// Clearing the current document passes the deleted document to
					// OnCurrentDocumentChanged as the old value.
					CurrentDocument = null;
				}
			}

			return res;
		}

		private void OnCurrentDocumentChanged(dynamic? oldValue, dynamic? value)
		{
			
			if (oldValue != null)
			{
				CheckNewDocumentToDeleteAsync(oldValue);
			}
		}
		
		public async void CheckNewDocumentToDeleteAsync(object document)
		{
			var fileName = "";
			var path = "";

			if (document is StorageFile storageFile)
			{
				fileName = storageFile.Name;
				path = storageFile.Path;
			}
			else if (document is CrossFileInfo crossFileInfo)
			{
				fileName = crossFileInfo.Name;
				path = crossFileInfo.FullPath;
			}

			// The comparison uses the full name with its extension. For example, with
			// LastNewDocName "Draft.docx", only a file named exactly "Draft.docx" is deleted, by
			// its path.
			if (!string.IsNullOrWhiteSpace(fileName))
			{
				if (LastNewDocName == fileName)
				{
					await FolderManager?.DeleteFileAsync(path);
				}
			}
		}
		
		
		public void CheckNewDocumentToDelete(object document)
		{
			var fileName = "";

			if (document is StorageFile storageFile)
			{
				fileName = storageFile.Name;
			}
			else if (document is CrossFileInfo crossFileInfo)
			{
				fileName = crossFileInfo.Name;
			}

			if (!string.IsNullOrWhiteSpace(fileName))
			{
				if (LastNewDocName == fileName)
				{
					// Unlike the async variant, this passes the document object rather than its
					// path.
					FolderManager?.DeleteFile(document);
				}
			}
		}
		

		public bool CheckExistingFileName(string fileName)
		{
			bool res = false;
			// Matching is on DisplayName, which has no extension, using case-sensitive ordinal
			// equality, so "notes" and "Notes" count as different names.
			if (UserDocuments.Any(d =>
				    (d is StorageFile storageFile && storageFile.DisplayName.Equals(fileName)) ||
				    (d is CrossFileInfo crossFileInfo && crossFileInfo.DisplayName.Equals(fileName))))
			{
				res = true;
			}

			return res;
		}

		public override void Dispose()
		{
			// The deletion check runs before the base class is disposed.
			CheckNewDocumentToDelete(CurrentDocument);
			base.Dispose();
		}
	}
}
