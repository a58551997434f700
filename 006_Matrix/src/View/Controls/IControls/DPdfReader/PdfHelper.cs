/*
 * Keeps the list of PDF files found in the current user's documents profile folder, and tracks
 * which one is selected. The PDF reader view models listen to its CurrentPdfFileChanged event.
 * SetPdfList refills the list on a background task; it runs at construction and again on the
 * refresh message, and calls SetAutoConfiguration once the files are added. Plugin messages drive
 * paging through the list and deleting the selected document. Deleting the selected document sets
 * the selection to null, so listeners see the change.
 */
using Matrix.Shared;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Utility.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.DPdfReader
{
    public class PdfHelper : IControlHelperBase
    {

        public event EventHandler<PropertyValueChangedEventArgs> CurrentPdfFileChanged;

        private List<object> _pdfList;

        private object _currentPdfFile;

        public List<object> PdfList
        {
            get => _pdfList;
            set
            {
                // Equality is by reference, so assigning the same list instance again does not
                // touch ListFromUserSettings.
                if (_pdfList == value)
                {
                    return;
                }

                // ListFromUserSettings is given the same instance, so later Clear and Add calls on
                // PdfList are seen through both properties.
                _pdfList = value;
                ListFromUserSettings = value;
            }
        }
        public object CurrentPdfFile
        {
            get => _currentPdfFile;
            set
            {
                object oldValue = _currentPdfFile;
                // Written before the equality check, so the player service records the file even
                // when it is already the current one.
                AppViewModel.App.PlayerService.LastFileSelected = value;
                if (value == _currentPdfFile)
                {
                    return;
                }

                _currentPdfFile = value;
                CurrentUserSettingsListItem = value;
                // Listeners such as PdfReaderViewModel react by copying the new file for display.
                OnCurrentPdfFileChanged(oldValue, value);
            }
        }

        private DirectoryInfo DocumentsFolder { get; set; }

        public IFolderManager FolderManager { get; set; } = DependencyService.Get<IFolderManager>();

        public PdfHelper()
        {
            // Matches the full name of the PdfPreview class, which is the view used for each list
            // item.
            ListItemContentType = "Matrix.View.Controls.IControls.DPdfReader.PdfPreview.PdfPreview";
            // Only starts the background load, so the list can still be empty when the constructor
            // returns.
            SetPdfList();
        }

        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
            MessagingCenter.Unsubscribe<Shared.Plugins.PluginBase,
                string>(this, "PdfDocumentsManagement_RefreshPdfDocuments");
            MessagingCenter.Unsubscribe<Shared.Plugins.PluginBase,
                string>(this, "ShowNextPdfDocuments");
            MessagingCenter.Unsubscribe<Shared.Plugins.PluginBase,
                string>(this, "ShowPreviousPdfDocuments");
            MessagingCenter.Unsubscribe<Shared.Plugins.PluginBase,
                string>(this, "PdfViewer_DeletePdfDocument");
        }

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
            // Every handler expects a PluginBase sender and a string message, and
            // UnsubscribeFromMessaging must use the same types and names to remove them.
            MessagingCenter.Subscribe<Shared.Plugins.PluginBase,
                string>(this, "PdfDocumentsManagement_RefreshPdfDocuments", (s, m) =>
                {
                    SetPdfList();
                });
            MessagingCenter.Subscribe<Shared.Plugins.PluginBase,
                string>(this, "ShowNextPdfDocuments", (s, m) =>
                {
                    NextItems(m);
                });
            MessagingCenter.Subscribe<Shared.Plugins.PluginBase,
                string>(this, "ShowPreviousPdfDocuments", (s, m) =>
                {
                    PreviousItems(m);
                });
            MessagingCenter.Subscribe<Shared.Plugins.PluginBase,
                string>(this, "PdfViewer_DeletePdfDocument", (s, m) =>
                {
                    // The message body is ignored; whatever file is current at that moment is
                    // deleted.
                    DeleteDocument(CurrentPdfFile);
                });


        }

        public void SetPdfList()
        {
            Task.Run(async () =>
            {
                // Once the list exists, this assignment hands the setter the same instance and
                // changes nothing; Clear then empties that instance in place.
                PdfList = PdfList ?? new List<object>();
                PdfList.Clear();
                // The folder is the documents profiles root joined with the user name, for example
                // root "…/Matrix/Profiles" and user "user1" give "…/Matrix/Profiles/user1".
                string CurrentDocumentsDirectory = Path.Combine(
                    FolderManager.GetDocumentsMatrixProfilesFolderPath(),
                    CurrentStateService.CurrentUser.Name);

                // The files are loaded only if the path is not blank and contains both "Matrix"
                // and the user name; otherwise the list stays empty and SetAutoConfiguration is
                // not called.
                if (!(string.IsNullOrWhiteSpace(CurrentDocumentsDirectory) ||
                      !CurrentDocumentsDirectory.Contains("Matrix") ||
                      !CurrentDocumentsDirectory.Contains(CurrentStateService.CurrentUser.Name)))
                {

                    // Only files with the ".pdf" extension are requested.
                    List<CrossFileInfo> files = (await FolderManager.GetCrossFilesByExtensionAsync(CurrentDocumentsDirectory, new[] { ".pdf" })).ToList();
                    foreach (var file in files)
                    {
                        PdfList.Add(file);
                    }
                    // Once filled, the list is shown in the cells, as the media helpers do after loading.
                    SetAutoConfiguration();
                }

            });
        }

        private void OnCurrentPdfFileChanged(object oldValue, object newValue)
        {
            // The old value is not passed on, so handlers always receive null as the old value.
            CurrentPdfFileChanged?.Invoke(this, new PropertyValueChangedEventArgs(null, newValue));
        }


        public void DeleteDocument(object document)
        {
            // Any object that is not a CrossFileInfo or a StorageFile is ignored.
            if (!((document is CrossFileInfo) || (document is StorageFile)))
            {
                return;  
            }

            // The folder manager is resolved again if it was set to null after construction.
            if (FolderManager == null)
            {
                FolderManager = DependencyService.Get<IFolderManager>();
            }

            // The returned task is not awaited, so the selection is cleared as soon as the delete
            // starts.
            FolderManager.DeleteFileAsync(document);
            if (document == CurrentPdfFile)
            {
                // Clearing the selection raises CurrentPdfFileChanged with null, and readers then
                // remove their copied file without copying a new one.
                CurrentPdfFile = null;
            }
        }

        /// <summary>
        /// Only forwards to the base implementation.
        /// </summary>
        public override void DisplayError(string messagingCenterMessage, object errorValue)
        {
            base.DisplayError(messagingCenterMessage, errorValue);
        }
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
