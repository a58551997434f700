/*
 * View model of the PDF reader. It shares the single PdfHelper held by the player service and
 * follows that helper's current file. Each new file is copied into a per-user folder under the
 * app's local data, and the copy's path is published through CurrentPdfSourcePath and its change
 * event. The flow is: helper event, then CurrentPdfFile, then the old copy is deleted, then the
 * new file is copied and the path is set. A static list of live readers lets Dispose keep a copy
 * that another reader still shows. Init must run before Dispose, because Dispose detaches from the
 * helper that Init sets.
 */
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using Microsoft.EntityFrameworkCore;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Windows.Storage;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace Matrix.View.Controls.IControls.DPdfReader.PdfReader
{
    public class PdfReaderViewModel : VMPluginContent<PdfReaderConfiguration>
    {
        public event EventHandler<PropertyValueChangedEventArgs<string>> CurrentPdfSourcePathChanged;

        private string _currentPdfSourcePath;
        private object _currentPdfFile;
        // Readers alive at the moment; a copied file is kept while another of them shows it.
        private static readonly List<PdfReaderViewModel> LiveReaders = new List<PdfReaderViewModel>();

        /// <summary>
        /// Resolved from the container when the instance is constructed.
        /// </summary>
        private ICurrentStateService CurrentStateService =
            App.Container.Resolve<ICurrentStateService>();
        public Command SetCurrentPdfSourcePathFromStringCommand { get; set; }
        public PdfHelper CurrentIControlHelper { get; set; }
        public string CurrentPdfSourcePath
        {
            get => _currentPdfSourcePath;
            set
            {
                var oldValue = _currentPdfSourcePath;
                // String comparison is by value, so setting an equal path raises no events.
                if (oldValue == value)
                {
                    return;
                }

                _currentPdfSourcePath = value;
                OnPropertyChanged(oldValue);
                OnCurrentPdfSourcePathChanged(oldValue, value);
            }
        }
        public object CurrentPdfFile
        {
            get => _currentPdfFile;
            set
            {
                var oldValue = _currentPdfFile;
                // Object comparison is by reference, so a different object describing the same
                // file still counts as a change.
                if (oldValue == value)
                {
                    return;
                }


                _currentPdfFile = value;
                OnPropertyChanged(oldValue);
                OnCurrentPdfFileChanged(oldValue, value);
            }
        }

        /// <summary>
        /// Passes a query that matches nothing and sets NoSetCurrent to true.
        /// </summary>
        public PdfReaderViewModel() : base(x => false, null, true)
        {
        }

        public PdfReaderViewModel(System.Linq.Expressions.Expression<Func<Shared.Models.Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {
        }

        public PdfReaderViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }


        public override void Init()
        {
            // The first reader to initialize creates the shared helper, which starts loading its
            // PDF list.
            if (Shared.ViewModels.AppViewModel.App.PlayerService.CurrentPdfHelper == null)
            {
                Shared.ViewModels.AppViewModel.App.PlayerService.CurrentPdfHelper = new PdfHelper();
            }

            CurrentIControlHelper = Shared.ViewModels.AppViewModel.App.PlayerService.CurrentPdfHelper;
            lock (LiveReaders)
            {
                // The check keeps the reader from being listed twice if Init runs again.
                if (!LiveReaders.Contains(this))
                {
                    LiveReaders.Add(this);
                }
            }
            base.Init();
            // The parameter is turned into a string, so the call resolves to the string overload,
            // which sets the path directly without copying anything.
            SetCurrentPdfSourcePathFromStringCommand = new Command((sourcePath) =>
            {
                SetCurrentPdfSourcePath(sourcePath.ToString());
            });

            // Takes over the helper's current selection; a non-null file goes through the setter
            // and is copied straight away.
            CurrentPdfFile = CurrentIControlHelper?.CurrentPdfFile;
            CurrentIControlHelper.CurrentPdfFileChanged += CurrentIControlHelper_CurrentPdfFileChanged;
        }

        protected void SetCurrentPdfSourcePath(string pdfSourcePath)
        {
            CurrentPdfSourcePath = pdfSourcePath;
        }

        /// <summary>
        /// Non-string arguments reach this overload. The file is copied into the profile folder,
        /// and the path is published only after the copy reports success.
        /// </summary>
        protected async void SetCurrentPdfSourcePath(object sourcePdfFile)
        {
            if (sourcePdfFile == null)
            {
                return;
            }

            string pdfFilename = null;
            // Folder is LocalFolder/Profiles/<user ID>, which is keyed by ID, whereas PdfHelper
            // lists files from a folder keyed by user name.
            string CurrentMatrixProfilesDirectory = Path.Combine(
                    Windows.Storage.ApplicationData.Current.LocalFolder.Path,
                     "Profiles",
                    CurrentStateService.CurrentUser.ID);


            // Only a CrossFileInfo supplies a name; for any other type pdfFilename stays null and
            // nothing is copied.
            if (sourcePdfFile is CrossFileInfo)
            {
                pdfFilename = ((CrossFileInfo)sourcePdfFile).Name;
            }

            if (!string.IsNullOrWhiteSpace(pdfFilename) && !string.IsNullOrEmpty(CurrentMatrixProfilesDirectory))
            {
                // The path assumes the copy keeps its file name, for example "doc.pdf" becomes
                // LocalFolder/Profiles/<ID>/doc.pdf.
                string currentPdfSourcePath = Path.Combine(CurrentMatrixProfilesDirectory, pdfFilename);
                if (!Directory.Exists(CurrentMatrixProfilesDirectory))
                {
                    // The folder is created on first use, so the copy has a destination.
                    Directory.CreateDirectory(CurrentMatrixProfilesDirectory);
                }

                if (await CurrentIControlHelper?.FolderManager?.CopyFileToAsync(sourcePdfFile, CurrentMatrixProfilesDirectory))
                {
                    CurrentPdfSourcePath = currentPdfSourcePath;
                }
            }
        }

        /// <summary>
        /// Runs on every change of the shared helper's selection, including a change to null after
        /// a delete.
        /// </summary>
        private void CurrentIControlHelper_CurrentPdfFileChanged(object sender, PropertyValueChangedEventArgs e)
        {
            CurrentPdfFile = e.NewValue;
        }

        private async void OnCurrentPdfFileChanged(object oldValue, object newValue)
        {
            // The previous copy is removed before the new file is copied. When newValue is null
            // only this delete happens, and CurrentPdfSourcePath keeps its old value.
            await CurrentIControlHelper?.FolderManager?.DeleteFileAsync(CurrentPdfSourcePath);
            SetCurrentPdfSourcePath(newValue);
        }
        private void OnCurrentPdfSourcePathChanged(string oldValue, string newValue)
        {
            CurrentPdfSourcePathChanged?.Invoke(this, new PropertyValueChangedEventArgs<string>(oldValue, newValue));
        }

        public void SetFitMode(PdfFitMode fitMode)
        {
            // The configuration setter raises the change notification.
            CurrentValue.FitMode = fitMode;
        }

        public override async void Dispose()
        {
            SetCurrentPdfSourcePathFromStringCommand = null;
            // Detaching first stops later selection changes from copying files into a reader that
            // is being torn down.
            CurrentIControlHelper.CurrentPdfFileChanged -= CurrentIControlHelper_CurrentPdfFileChanged;
            // Removes the copied file from the profile folder before base disposal, unless another
            // live reader still shows the same file.
            bool pathStillShown;
            lock (LiveReaders)
            {
                LiveReaders.Remove(this);
                // Matched by path. For example, if two readers show the same copy, the first one
                // disposed finds the other and keeps the file, and the second finds none and
                // deletes it.
                pathStillShown = LiveReaders.Exists(r => r.CurrentPdfSourcePath == CurrentPdfSourcePath);
            }
            if (!pathStillShown)
            {
                await CurrentIControlHelper?.FolderManager?.DeleteFileAsync(CurrentPdfSourcePath);
            }
            // Because the method is async void, base disposal runs only after the awaited delete
            // completes, and callers return before that.
            base.Dispose();
        }
    }
}
