/*
 * Tracks one selected media file from a PicturesHelper shared through the player service, and
 * exposes its image source, name, path, creation date and size for binding. Init reuses or creates
 * that helper, takes its selected file (or the first of its media files), then hooks the helper's
 * change event and a show/hide-details message. Setting SelectedMediaFile fills the displayed
 * fields by the file's runtime type and then raises SelectedMediaFileChanged. The helper's change
 * event and the message subscription both hold a reference to this instance, and Dispose releases
 * both.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime;
using System.Runtime.CompilerServices;
using Windows.Security.Authentication.Web.Core;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Xamarin.Forms;
using Windows.Storage.AccessCache;

using Windows.Storage.Streams;
using Matrix.Shared.Resources;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility.Events;
using ImageSource = Xamarin.Forms.ImageSource;
using Stream = System.IO.Stream;

namespace Matrix.View.Controls.IControls.Multimedia.Pictures.PictureViewer
{
    public class PictureViewerViewModel : VMPluginContent<PictureViewerConfiguration>
    {
        public PicturesHelper PicturesHelper { get; set; }
        /// <summary>
        /// Raised once SetSelectedMediaFileProperties has returned; for a StorageFile that happens
        /// at its first await, so handlers may run before the displayed fields are filled.
        /// </summary>
        public event EventHandler<PropertyValueChangedEventArgs> SelectedMediaFileChanged;

        #region Model Properties

        /// <summary>
        /// Typed as object because it may hold a StorageFile, a CrossFileInfo or any other value;
        /// any other value clears the displayed fields.
        /// </summary>
        object _selectedMediaFile;
        public object SelectedMediaFile
        {
            get => _selectedMediaFile;
            set
            {
                var oldValue = _selectedMediaFile;
                // Compares references, so assigning the same instance again skips the reload and
                // raises no event, while a different instance for the same file still reloads.
                if (oldValue == value)
                    return;
                _selectedMediaFile = value;
                OnPropertyChanged(oldValue, nameof(SelectedMediaFile));
                OnSelectedMediaFileChanged(oldValue, value);
            }
        }

        ImageSource _displayedMediaFileSource;
        public ImageSource DisplayedMediaFileSource
        {
            get => _displayedMediaFileSource;
            set
            {
                var oldValue = _displayedMediaFileSource;
                // The casts force a reference comparison, so any new ImageSource instance counts
                // as a change, even one built from the same stream.
                if ((object)oldValue == (object)value)
                    return;
                _displayedMediaFileSource = value;
                OnPropertyChanged(oldValue, nameof(DisplayedMediaFileSource));
            }
        }

        string _displayedMediaFileFullPath;
        public string DisplayedMediaFileFullPath
        {
            get => _displayedMediaFileFullPath;
            set
            {
                var oldValue = _displayedMediaFileFullPath;
                if (oldValue == value)
                    return;
                _displayedMediaFileFullPath = value;
                OnPropertyChanged(oldValue, nameof(DisplayedMediaFileFullPath));
            }
        }

        string _displayedMediaFileName;
        public string DisplayedMediaFileName
        {
            get => _displayedMediaFileName;
            set
            {
                var oldValue = _displayedMediaFileName;
                if (oldValue == value)
                    return;
                _displayedMediaFileName = value;
                OnPropertyChanged(oldValue, nameof(DisplayedMediaFileName));
            }
        }

        /// <summary>
        /// Holds DateTime.MinValue when the selection is neither a StorageFile nor a CrossFileInfo.
        /// </summary>
        DateTime _displayedMediaFileCreationDate;
        public DateTime DisplayedMediaFileCreationDate
        {
            get => _displayedMediaFileCreationDate;
            set
            {
                var oldValue = _displayedMediaFileCreationDate;
                if (oldValue == value)
                    return;
                _displayedMediaFileCreationDate = value;
                OnPropertyChanged(oldValue, nameof(DisplayedMediaFileCreationDate));
            }
        }

        double _displayedMediaFileWidth;
        public double DisplayedMediaFileWidth
        {
            get => _displayedMediaFileWidth;
            set
            {
                var oldValue = _displayedMediaFileWidth;
                if (oldValue == value)
                    return;
                _displayedMediaFileWidth = value;
                OnPropertyChanged(oldValue, nameof(DisplayedMediaFileWidth));
            }
        }

        double _displayedMediaFileHeight;
        public double DisplayedMediaFileHeight
        {
            get => _displayedMediaFileHeight;
            set
            {
                var oldValue = _displayedMediaFileHeight;
                if (oldValue == value)
                    return;
                _displayedMediaFileHeight = value;
                OnPropertyChanged(oldValue, nameof(DisplayedMediaFileHeight));
            }
        }

        /// <summary>
        /// Changed only through the show/hide-details message; each message flips it.
        /// </summary>
        bool _isDisplayedMediaFileInfoVisible;
        public bool IsDisplayedMediaFileInfoVisible
        {
            get => _isDisplayedMediaFileInfoVisible;
            set
            {
                var oldValue = _isDisplayedMediaFileInfoVisible;
                if (oldValue == value)
                    return;
                _isDisplayedMediaFileInfoVisible = value;
                OnPropertyChanged(oldValue, nameof(IsDisplayedMediaFileInfoVisible));
            }
        }

        #endregion

        /// <summary>
        /// Passes the base a query that matches no content, no includes, and NoSetCurrent set to
        /// true.
        /// </summary>
        public PictureViewerViewModel()
            : this(x => false, null, true)
        {

        }

        public PictureViewerViewModel(Expression<Func<Shared.Models.Content, bool>> query = null,
            Includes<Shared.Models.Content> Includes = null, bool NoSetCurrent = false)
            : base(query, Includes, NoSetCurrent)
        {

        }

        /// <summary>
        /// Builds this view model with the query, includes and NoSetCurrent of another view model.
        /// </summary>
        public PictureViewerViewModel(ViewModelBase<Shared.Models.Content> ViewModel)
            : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {

        }

        public override void Init()
        {
            // The first Init to run creates the helper; later instances reuse it, so every viewer
            // follows the same selection.
            if (AppViewModel.App.PlayerService.CurrentPicturesHelper == null)
                AppViewModel.App.PlayerService.CurrentPicturesHelper = new PicturesHelper();
            PicturesHelper = AppViewModel.App.PlayerService.CurrentPicturesHelper;

            base.Init();

            // If the selection resolves to null while nothing was selected before, the setter
            // returns early and the displayed fields keep their defaults.
            if (PicturesHelper != null)
            {
                if (PicturesHelper.SelectedMediaFile != null)
                    SelectedMediaFile = PicturesHelper.SelectedMediaFile;
                else
                    SelectedMediaFile = PicturesHelper.MediaFiles?.FirstOrDefault();
            }

            // These subscriptions stay in place until Dispose, so the shared helper and the
            // messaging centre keep this instance reachable until then.
            HookEvents();
            SubscribeToMessaging();
        }


        #region Messaging

        protected void SubscribeToMessaging()
        {
            // Any PluginBase sender can post this message, but the handler toggles the details
            // only when the message argument also equals "PictureViewer_ShowHideDetails".
            MessagingCenter.Subscribe<PluginBase, string>(this, "PictureViewer_ShowHideDetails",
                (PluginBase s, string m) =>
                {
                    SetMediaFileInfoVisibility(m);
                });
        }

        private void SetMediaFileInfoVisibility(string action)
        {
            switch (action)
            {
                case "PictureViewer_ShowHideDetails":
                    // Each matching message flips the flag, so two messages in a row restore the
                    // previous state.
                    this.IsDisplayedMediaFileInfoVisible = !this.IsDisplayedMediaFileInfoVisible;
                    break;
            }
        }

        protected void UnsubscribeFromMessaging()
        {
            // Uses the same sender type and message name as the subscription, which is what
            // matches it for removal.
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "PictureViewer_ShowHideDetails");
        }

        #endregion

        #region Events Handlers

        protected void HookEvents()
        {
            // PicturesHelper has a public setter, so a helper assigned after Init is neither
            // hooked here nor unhooked in UnhookEvents.
            if (this.PicturesHelper != null)
                this.PicturesHelper.SelectedMediaFileChanged += PicturesHelper_SelectedMediaFileChanged; ;

        }

        protected void UnhookEvents()
        {
            if (this.PicturesHelper != null)
                this.PicturesHelper.SelectedMediaFileChanged -= PicturesHelper_SelectedMediaFileChanged; ;

        }

        private void PicturesHelper_SelectedMediaFileChanged(object sender, PropertyValueChangedEventArgs e)
        {
            // Mirrors the helper's selection; the setter's reference check stops a repeated notice
            // for the same file from reloading it.
            this.SelectedMediaFile = e.NewValue;
        }

        void OnSelectedMediaFileChanged(object oldFile, object newFile)
        {
            // The fields start loading before listeners are told, so a listener reads them in
            // whatever state the load has reached.
            SetSelectedMediaFileProperties(newFile);
            PropertyValueChangedEventArgs eventArgs =
            new PropertyValueChangedEventArgs(
            oldValue: oldFile, newValue: newFile);
            RaiseSelectedFileChanged(eventArgs);
        }

        private void RaiseSelectedFileChanged(PropertyValueChangedEventArgs args)
        {
            SelectedMediaFileChanged?.Invoke(this, args);
        }

        #endregion

        #region Helpers

        protected async void SetSelectedMediaFileProperties(object selectedFile)
        {
            try
            {
                ImageSource imageSource = null;
                // The branch is chosen by the runtime type of the selection; null falls through to
                // the reset branch.
                if (selectedFile is Windows.Storage.StorageFile)
                {
                    StorageFile file = selectedFile as StorageFile;
                    // A StorageFile without "image" in its content type sets the source to null
                    // but leaves the name, path, date and size of the previous file in place.
                    if (file.ContentType.Contains("image"))
                    {
                        // The lambda captures this one stream, so every call to the factory by
                        // FromStream gets the same stream object.
                        System.IO.Stream stream = await file.OpenStreamForReadAsync();
                        if (stream != null)
                            imageSource = ImageSource.FromStream(() => stream);
                        this.DisplayedMediaFileName = file.Name;
                        this.DisplayedMediaFileFullPath = file.Path;
                        this.DisplayedMediaFileCreationDate = file.DateCreated.DateTime;
                        // ImageProperties reports width and height as unsigned integers; they are
                        // widened to double here.
                        var imageProperties = await file.Properties.GetImagePropertiesAsync();
                        if (imageProperties != null)
                        {
                            this.DisplayedMediaFileWidth = imageProperties.Width;
                            this.DisplayedMediaFileHeight = imageProperties.Height;
                        }
                    }
                }
                else if (selectedFile is CrossFileInfo)
                {
                    var crossFileInfo = selectedFile as CrossFileInfo;
                    if (crossFileInfo != null)
                    {
                        if (crossFileInfo.FileStream != null)
                            imageSource = ImageSource.FromStream(() => crossFileInfo.FileStream);

                        this.DisplayedMediaFileName = crossFileInfo.Name;
                        this.DisplayedMediaFileFullPath = crossFileInfo.FullPath;
                        this.DisplayedMediaFileCreationDate = crossFileInfo.CreationDateOffset.DateTime;
                        // Width and height change only when Properties is a
                        // CrossImageFileProperties; otherwise the previous file's size remains.
                        var crossImageFileProperties = (crossFileInfo?.Properties as CrossImageFileProperties);
                        if (crossImageFileProperties != null)
                        {
                            this.DisplayedMediaFileWidth = crossImageFileProperties.Width;
                            this.DisplayedMediaFileHeight = crossImageFileProperties.Height;
                        }
                    }
                }
                else
                {
                    // Every field is reset, so the bound view shows no image, no name, a creation
                    // date of DateTime.MinValue and a size of 0 by 0.
                    imageSource = null;
                    this.DisplayedMediaFileName = null;
                    this.DisplayedMediaFileFullPath = null;
                    this.DisplayedMediaFileCreationDate = DateTime.MinValue;
                    this.DisplayedMediaFileWidth = 0;
                    this.DisplayedMediaFileHeight = 0;
                }
                // The source is set once, after the branch, so each branch only needs to build a
                // local value.
                this.DisplayedMediaFileSource = imageSource;
                imageSource = null;
            }
            catch (Exception)
            {

            }
        }


        #endregion

        /// <summary>
        /// Detaches this instance only; the shared helper stays on the player service for other
        /// viewers to use.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeFromMessaging();
            UnhookEvents();
        }
    }

    /// <summary>
    /// Adds nothing to MediaPlayerConfigurationBase; it exists as the configuration type tied to
    /// this viewer.
    /// </summary>
    public class PictureViewerConfiguration : MediaPlayerConfigurationBase
    {
        public PictureViewerConfiguration()
        {

        }
    }
}
