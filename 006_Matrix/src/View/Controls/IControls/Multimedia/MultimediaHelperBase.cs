/*
 * Keeps a list of media files and folders for a player grid, loads it off the UI thread through an
 * IFolderManager, and tracks the selected item and its playing index for previous/next navigation.
 * A load runs when the player grid appears, when the current grid changes, or when RootFolder gets
 * a new value. With no RootFolder it lists only matching files under the configured root joined
 * with the current user's name. Otherwise it lists that folder's subfolders and matching files,
 * optionally headed by a "..." entry pointing to the parent. Selecting a folder entry sets
 * RootFolder, so browsing is driven through SelectedMediaFile. Init must run first, because it
 * supplies the folder manager that a load needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Plugins.Multimedia;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using Windows.Storage;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.Multimedia
{
    public class MultimediaHelperBase : IControlHelperBase
    {

        #region--Events--

        public event EventHandler<ItemsEventArgs> MediaFilesLoadCompleted;
        public event EventHandler MediaFilesLoadFailed;
        public EventHandler MediaFilePreviewsDisplayed;
        public event EventHandler<PropertyValueChangedEventArgs> SelectedMediaFileChanged;

        #endregion

        #region -- Properties --

        #region -- Infrasturcture Properties --

        internal IFolderManager FolderManager { get; set; }
        internal string[] MediaFileTypes { get; set; }
        internal string MediaFilesRootFolder { get; set; }

        #endregion

        private List<object> _mediaFiles;

        /// <summary>
        /// Setting MediaFiles also stores the same list in ListFromUserSettings, so both names
        /// refer to one list object; assigning the same reference again does nothing.
        /// </summary>
        public List<object> MediaFiles
        {
            get => _mediaFiles;
            set
            {
                if (value == _mediaFiles)
                    return;

                _mediaFiles = value;
                ListFromUserSettings = value;
            }
        }

        private List<object> _shufflePlayedTrack;
        /// <summary>
        /// History of items selected while shuffle is on, in selection order; it is created on
        /// first use by AddToShufflePlayedTracks and cleared when shuffle toggles or an item is
        /// picked from the preview.
        /// </summary>
        public List<object> ShufflePlayedTracks
        {
            get => _shufflePlayedTrack;
            private set
            {
                if (value == _shufflePlayedTrack)
                    return;

                _shufflePlayedTrack = value;
            }
        }
        /// <summary>
        /// Position of the selected item: in ShufflePlayedTracks while shuffling, otherwise in
        /// MediaFiles; previous and next navigation start from it.
        /// </summary>
        public int CurrentPlayingTrackIndex { get; private set; }
        /// <summary>
        /// When true, previous/next wrap around past either end of the list instead of stopping.
        /// </summary>
        public bool CanRestart { get; private set; } = true;

        private bool _isShuffle;
        public bool IsShuffle
        {
            get => _isShuffle;
            set
            {
                if (value == _isShuffle)
                    return;

                _isShuffle = value;
                OnIsShuffleChanged(value);

            }
        }

        /// <summary>
        /// The one that is is being played.
        /// </summary>
        private object _selectedMediaFile;

        public object SelectedMediaFile
        {
            get => _selectedMediaFile;
            set
            {
                var formerMediaFile = _selectedMediaFile;
                // LastFileSelected is written before the equality check, so the player service
                // records the value even when it is unchanged.
                AppViewModel.App.PlayerService.LastFileSelected = value;
                if (value == _selectedMediaFile)
                    return;
                _selectedMediaFile = value;
                OnSelectedMediaFileChanged(formerMediaFile, value);
            }
        }


        private string _rootFolder;
        /// <summary>
        /// RootFolder  that is currently passed in the previews using  current filter .
        /// </summary>
        public string RootFolder
        {
            get => _rootFolder;
            set
            {
                if (value == _rootFolder)
                    return;
                _rootFolder = value;
                // Each new value starts a reload through RefreshMediaFiles, which is async void,
                // so the setter returns before the new list is in place.
                RefreshMediaFiles();
            }
        }

        /// <summary>
        /// Upper limit for folder browsing, set only by the "ChangeMultimediaRootFolder" message;
        /// no "..." entry is offered when the listed folder's path equals it.
        /// </summary>
        private string _maxRootFolder { get; set; }
        /// <summary>
        /// Set true only when a folder entry is selected; the next load reads it to decide whether
        /// to add "..." and resets it in its finally block, so it affects a single load.
        /// </summary>
        private bool _isParentDirectoryAbilited;
        #endregion

        public MultimediaHelperBase()
        {
        }
        internal override void Init()
        {
            FolderManager = DependencyService.Get<IFolderManager>();
            base.Init();
        }
        public override void SubscribeToMessaging()
        {
            // The plugin message sets both the listed folder and the browsing limit to the same
            // path.
            MessagingCenter.Subscribe<MultimediaPlugin, string>(this, "ChangeMultimediaRootFolder",
                (s, m) => { ChangeRootFolder(m); });

            base.SubscribeToMessaging();
        }
        public override void UnsubscribeFromMessaging()
        {
            MessagingCenter.Unsubscribe<MultimediaPlugin, string>(this, "ChangeMultimediaRootFolder");
            base.UnsubscribeFromMessaging();

        }

        private void ChangeRootFolder(string rootFolder)
        {
            RootFolder = rootFolder;
            _maxRootFolder = rootFolder;
        }

        /// <summary>
        /// The base handling and the preview notification run only when the load produced a list; a
        /// failed load returns early.
        /// </summary>
        internal override async void OnPlayerGridAppeared()
        {
            var mediaLoaded = await LoadMediaFiles();
            if (!mediaLoaded) // no files has been fetched from the current stream
                return;

            base.OnPlayerGridAppeared();
            MediaFilePreviewsDisplayed?.Invoke(this, EventArgs.Empty);
        }
        protected override async void OnCurrentGridChanged()
        {
            // With RootFolder null the next load lists the user's root folder; if it was not null
            // already, this assignment also starts a reload through the setter.
            RootFolder = null; // ensure it is null;

            if (MediaFiles == null || MediaFiles?.Count == 0) // ensure the mediafiels has been fetch
                await LoadMediaFiles();
            base.OnCurrentGridChanged();
            if (MediaFiles?.Count > 0)
            {
                MediaFilePreviewsDisplayed?.Invoke(this, EventArgs.Empty);
            }


        }
        /// <summary>
        /// Runs the work on the thread pool and returns true only when a new list was assigned; any
        /// exception inside is swallowed and gives false. OnMediaFilesLoadEnd is called after the
        /// background work finishes, on either outcome.
        /// </summary>
        public virtual async Task<bool> LoadMediaFiles()
        {
            var loaded = false;
            await Task.Run(async () =>
            {
                try
                {
                    if (FolderManager == null
                    || string.IsNullOrWhiteSpace(this.MediaFilesRootFolder) || string.IsNullOrWhiteSpace(this.MediaFilesRootFolder))
                        return;

                    if (RootFolder == null)
                    {
                        // For example, a root of "D:\Media" and a user named "guest" give
                        // "D:\Media\guest".
                        var filesPath = Path.Combine(MediaFilesRootFolder, CurrentStateService.CurrentUser.Name);
                        if (MediaFileTypes?.Any() != true)
                            return;
                        // In user-root mode only files are listed, with no folders and no "..."
                        // entry.
                        var videosFiles = await FolderManager.GetFilesByExtensionAsync(filesPath, MediaFileTypes);
                        MediaFiles = new List<object> (videosFiles);
                        loaded = true;
                        return;
                    }
                    if (MediaFileTypes?.Any() != true)
                        return;

                    // parentFolder is the folder for RootFolder itself; its Path is compared with
                    // the browsing limit, and its parent becomes the "..." target.
                    var parentFolder = await StorageFolder.GetFolderFromPathAsync(RootFolder);
                    var filtredFiles = await FolderManager.GetFilesByExtensionAsync(RootFolder, MediaFileTypes);
                    var parentFolders = new List<object>();
                    // The "..." entry appears only when this load follows a folder selection and
                    // the folder is not the browsing limit.
                    if (_isParentDirectoryAbilited && parentFolder.Path != _maxRootFolder)
                    {
                        var parentParentFolder = await parentFolder.GetParentAsync();
                        var parentFolderItem = new CrossFolderInfo("...", parentParentFolder.Path);
                        parentFolders.Add(parentFolderItem);
                    }

                    // The cast requires GetFoldersAsync to return a sequence of StorageFolder; if
                    // it does not, the exception is swallowed and the load fails.
                    var folders = (IEnumerable<StorageFolder>)await FolderManager.GetFoldersAsync(RootFolder);
                    parentFolders.AddRange(folders);
                    // Union keeps "..." and the folders ahead of the files and drops duplicates by
                    // default equality.
                    var pairsWithParents = parentFolders.Union(filtredFiles);
                    MediaFiles = new List<object> (pairsWithParents);
                    loaded = true;

                }
                catch (Exception) { }
                finally // the reset of the above operations
                {
                    // Resetting here means a later load started in another way, such as a refresh,
                    // lists no "..." entry.
                    _isParentDirectoryAbilited = false;
                }
            });
            OnMediaFilesLoadEnd(loaded);
            return loaded;
        }
        internal virtual void OnMediaFilesLoadEnd(bool loaded)
        {
            if (loaded)
            {
                MediaFilesLoadCompleted?.Invoke(this, new ItemsEventArgs(MediaFiles));
            }
            else
            {
                MediaFilesLoadFailed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// SetAutoConfiguration runs only after a successful load; on failure nothing more happens.
        /// </summary>
        protected virtual async void RefreshMediaFiles()
        {
            var loaded = await LoadMediaFiles();
            if (!loaded)             {
                return;
            }
            SetAutoConfiguration();
        }

        /// <summary>
        /// Example: with MediaFiles [a, b, c] and b selected, turning shuffle off sets the index to
        /// 1, and turning it on sets it to 0; the history is cleared in both cases.
        /// </summary>
        private void OnIsShuffleChanged(bool isShuffle)
        {
            ShufflePlayedTracks?.Clear();
            if (isShuffle)
            {
                CurrentPlayingTrackIndex = 0;
            }
            else if (MediaFiles != null && MediaFiles.Any(element => element == SelectedMediaFile))
            {
                var selectedMediaIndex = MediaFiles.IndexOf(SelectedMediaFile);
                CurrentPlayingTrackIndex = selectedMediaIndex;
            }
            else
                CurrentPlayingTrackIndex = 0;

        }

        private void AddToShufflePlayedTracks(object audioFile)
        {
            if (ShufflePlayedTracks == null)
                ShufflePlayedTracks = new List<object>();

            ShufflePlayedTracks.Add(audioFile);
        }

        /// <summary>
        /// Treats two folders as equal when their Path strings match; a null folder or path throws.
        /// </summary>
        public class FolderPathEqualityComparer : IEqualityComparer<StorageFolder>
        {
            public bool Equals(StorageFolder x, StorageFolder y)
            {
                return x.Path == y.Path;
            }

            public int GetHashCode(StorageFolder obj)
            {
                return obj.Path.GetHashCode();
            }
        }

        /// <summary>
        /// The index is updated before any folder navigation, and the event is raised last, after a
        /// reload for a selected folder has already started.
        /// </summary>
        private void OnSelectedMediaFileChanged(object oldValue, object newValue)
        {
            // updates the current file index;
            if (newValue != null)
            {
                if (MediaFiles != null || MediaFiles?.Count > 0)
                {
                    if (IsShuffle)
                    {
                        AddToShufflePlayedTracks(newValue);
                        // The new item is the last one in the history, so the index points at it;
                        // for example, a third shuffled pick gives index 2.
                        CurrentPlayingTrackIndex = ShufflePlayedTracks.Count - 1;
                    }
                    // Outside shuffle mode the index is the position in MediaFiles.
                    else
                        CurrentPlayingTrackIndex = MediaFiles.IndexOf(newValue);
                }

                // Both real folders and "..." entries navigate, and both set the flag that lets
                // the next load add a parent entry.
                if (newValue is StorageFolder folder)
                {
                    _isParentDirectoryAbilited = true;
                    RootFolder = folder.Path;
                }
                else if (newValue is CrossFolderInfo crossFolder)
                {
                    _isParentDirectoryAbilited = true;
                    RootFolder = crossFolder.Path;
                }
            }
            PropertyValueChangedEventArgs e = new PropertyValueChangedEventArgs(oldValue, newValue);
            RaiseSelectedMediaFileChanged(e);
        }

        private void RaiseSelectedMediaFileChanged(PropertyValueChangedEventArgs args)
        {
            SelectedMediaFileChanged?.Invoke(this, args);

        }

        /// <summary>
        /// A null item is ignored after the base call. Otherwise the selection is recorded first,
        /// including in the shuffle history, and the history is emptied afterwards.
        /// </summary>
        internal override void SelectFromPreview(object item)
        {
            base.SelectFromPreview(item);
            if (item == null)
                return;
            SelectedMediaFile = item;
            ShufflePlayedTracks?.Clear();
        }
        /// <summary>
        /// Only CrossFileInfo and StorageFile items are deleted; the folder manager is fetched if
        /// it is missing. Deleting the selected item sets the selection to null, which raises
        /// SelectedMediaFileChanged with a null new value.
        /// </summary>
        protected virtual void DeleteMediaFile(object mediaFile)
        {
            if (mediaFile is CrossFileInfo || mediaFile is StorageFile)
            {
                if (FolderManager == null)
                    FolderManager = DependencyService.Get<IFolderManager>();
                FolderManager.DeleteFileAsync(mediaFile);

                if (mediaFile == SelectedMediaFile)
                    SelectedMediaFile = null;
            }
        }
        /// <summary>
        /// Returns null when there is no earlier item; exceptions also give null. Example: with 3
        /// files and index 0, the candidate is -1, which wraps to 2 when CanRestart is set;
        /// otherwise it becomes 0, equals the reference, and gives null. With a single file the
        /// wrap lands back on 0, so the result is null.
        /// </summary>
        private object GetPreviousMediaFile(int referenceIndex)
        {
            object previousMediaFile = null;
            try
            {
                if (IsShuffle && ShufflePlayedTracks != null && ShufflePlayedTracks?.Count > 0)
                {
                    var index = referenceIndex - 1;
                    if (index < 0 || index >= ShufflePlayedTracks.Count)
                    {
                        if (CanRestart)
                            index = ShufflePlayedTracks.Count - 1;
                        else
                            index = referenceIndex;
                    }
                    if (index != referenceIndex)
                        previousMediaFile = ShufflePlayedTracks[index];

                }
                else if (MediaFiles != null && MediaFiles?.Count > 0)
                {
                    var index = referenceIndex - 1;
                    if (index < 0 || index >= MediaFiles.Count)
                    {
                        if (CanRestart)
                            index = MediaFiles.Count - 1;
                        else
                            index = referenceIndex;
                    }
                    if (index != referenceIndex)
                        previousMediaFile = MediaFiles[index];

                }
            }
            catch (Exception) { }

            return previousMediaFile;
        }
        /// <summary>
        /// A null result leaves the selection as it is; a new selection updates
        /// CurrentPlayingTrackIndex through OnSelectedMediaFileChanged.
        /// </summary>
        public void SelectPreviousMedia()
        {
            try
            {
                var nextFile = GetPreviousMediaFile(CurrentPlayingTrackIndex);
                if (nextFile != null)
                {
                    SelectedMediaFile = nextFile;
                }
            }
            catch (Exception) { }
        }
        private object GetNextMediaFile(int referenceIndex)
        {
            object nextMediaFile = null;
            try
            {
                if (IsShuffle && ShufflePlayedTracks != null && ShufflePlayedTracks?.Count > 0)
                {

                }
                else if (MediaFiles != null && MediaFiles?.Count > 0)
                {
                    // Example in list order: with 3 files and index 2, the candidate 3 wraps to 0
                    // when CanRestart is set; otherwise it stays 2 and the result is null.
                    var index = referenceIndex + 1;
                    if (index >= MediaFiles.Count || index < 0)
                    {
                        if (CanRestart)
                            index = 0;
                        else
                            index = referenceIndex;
                    }
                    if (index != referenceIndex)
                        nextMediaFile = MediaFiles[index];

                }
            }
            catch (Exception) { }

            return nextMediaFile;
        }
        /// <summary>
        /// Same pattern as SelectPreviousMedia, but moving forward.
        /// </summary>
        public void SelectNextMedia()
        {
            try
            {
                var nextFile = GetNextMediaFile(CurrentPlayingTrackIndex);
                if (nextFile != null)
                {
                    SelectedMediaFile = nextFile;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Subscribers are removed before the selection is reset, so clearing it raises no event to
        /// old handlers; LastFileSelected is still set to null. MediaFiles is cleared in place,
        /// which also empties the list shared with ListFromUserSettings.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            MediaFilesLoadCompleted = null;
            MediaFilesLoadFailed = null;
            MediaFilePreviewsDisplayed = null;
            SelectedMediaFileChanged = null;
            SelectedMediaFile = null;
            FolderManager = null;
            CurrentPlayingTrackIndex = 0;
            MediaFiles?.Clear();

        }

    }
}
