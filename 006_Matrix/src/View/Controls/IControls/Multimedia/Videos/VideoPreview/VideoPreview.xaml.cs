/*
 * Provides a Xamarin.Forms preview tile for a video item, along with the view model that links
 * that tile to the VideosHelper held by the player service. The view model listens for
 * "SetVideoPreviewCurrentValue" messages, which attach an item to the current content and choose a
 * preview image. It also listens for "SelectVideo" messages, which pass the attached item to the
 * helper. Init assigns the helper that OnCurrentChange and SelectVideo dereference, so it has to
 * run before them. Disposing the view removes its bindings and disposes its view model.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Autofac;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Image = Xamarin.Forms.Image;

namespace Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview
{
    [Description("it-IT", "Visualizza l'anteprima di un elemento video.")]
    [Description("us-US", "Shows an video element preview.")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [EditorIControl(typeof(VideoPreviewConfiguration), typeof(VideoPreviewViewModel), null, 1)]
    public partial class VideoPreview : ContentView, IControl, IDisposable, IPlayerIControl
    {

        #region Binders
        public string Binder { get; set; }
        public string Binder1 { get; set; }
        public string Binder2 { get; set; }
        public string Binder3 { get; set; }
        public string Binder4 { get; set; }
        #endregion

        #region Properties
        public object Value { get; set; }
        public object ControlImage { get; set; }

        public object Context { get; set; }
        #endregion

        #region Constructor
        public VideoPreview()
        {
            InitializeComponent();
            InitAsync();
        }

        #endregion

        /// <summary>
        /// Removes the bindings on the background color, the embedded image and the file-name label
        /// so they stop tracking the view model, then disposes the view model only if the binding
        /// context is a VideoPreviewViewModel.
        /// </summary>
        public void Dispose()
        {
            RemoveBinding(BackgroundColorProperty);
            EmbeddedImage.RemoveBinding(Image.SourceProperty);
            DisplayedFileName.RemoveBinding(Label.TextProperty);
            DisplayedFileName.RemoveBinding(Label.TextColorProperty);
            DisplayedFileName.RemoveBinding(Label.FontSizeProperty);
            DisplayedFileName.RemoveBinding(Label.FontFamilyProperty);

            if (this.BindingContext is VideoPreviewViewModel webPreviewViewModel)
            {
                webPreviewViewModel.Dispose();
                webPreviewViewModel = null;
            }
        }

        /// <summary>
        /// The explicit implementation lets IPlayerIControl callers read and replace the same Forms
        /// BindingContext that the bindings use.
        /// </summary>
        object IPlayerIControl.BindingContext { get => this.BindingContext; set => this.BindingContext = value; }

        void IControl.Focus()
        {

        }

        public async Task InitAsync()
        {
           
        }
    }



    #region ViewModel and Configuration
    /// <summary>
    /// Stores the chosen video item in CurrentValue.AssociatedItem and exposes ImageSourcePath,
    /// which names the embedded resource the preview shows.
    /// </summary>
    public class VideoPreviewViewModel : ListItemIControlViewModelBase<VideoPreviewConfiguration>
    {

        private VideosHelper _currentIControlHelper;
        /// <summary>
        /// The setter also assigns IControlHelperBase, so the base class works with the same helper
        /// instance; assigning the same value does nothing.
        /// </summary>
        public VideosHelper CurrentIControlHelper 
        {
            get { return _currentIControlHelper; }
            set
            {
                if (_currentIControlHelper == value)
                    return;

                _currentIControlHelper = value;
                this.IControlHelperBase = value;
            }
        }

        #region ImageSourcePath
        /// <summary>
        /// Raises a change notification only when the path actually differs from the stored one.
        /// </summary>
        public string ImageSourcePath {
            get => _imageSourcePath;
            set
            {
                var oldValue = _imageSourcePath;
                if (_imageSourcePath == value)
                    return;
                _imageSourcePath = value;
                OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// Starts at the film placeholder, which is the same path SetPictureSource falls back to.
        /// </summary>
        private string _imageSourcePath = "IControlPreviews.Film_LightGray_100x100.png";
        #endregion

        #region ViewModel lifecycle
        /// <summary>
        /// The query x =&gt; false matches no content; the call passes null includes and sets
        /// NoSetCurrent to true.
        /// </summary>
        public VideoPreviewViewModel() : base(x => false, null, true)
        {
        }

        public VideoPreviewViewModel(System.Linq.Expressions.Expression<Func<Shared.Models.Content, bool>> query = null, Includes<Shared.Models.Content> Includes = null, bool NoSetCurrent = false)
            : base(query, Includes, NoSetCurrent)
        {
        }

        /// <summary>
        /// Builds a new view model that reuses another view model's query, includes and
        /// NoSetCurrent flag.
        /// </summary>
        public VideoPreviewViewModel(ViewModelBase<Shared.Models.Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        { }

        /// <summary>
        /// Creates the VideosHelper on the player service only if none exists, so every preview
        /// view model that runs Init shares one instance.
        /// </summary>
        public override void Init()
        {
            if (AppViewModel.App.PlayerService.CurrentVideosHelper == null)
                AppViewModel.App.PlayerService.CurrentVideosHelper = new VideosHelper();

            this.CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentVideosHelper;

            base.Init();
        }

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();

            MessagingCenter.Subscribe<IControlsHelper, Dictionary<object,object>>(this, "SetVideoPreviewCurrentValue", (s, args) =>
            {
                AutoSetCurrentValue(args);
            });

            MessagingCenter.Subscribe<Shared.Plugins.PluginBase, string>(this, "SelectVideo", (s,m) =>
            {
               this.SelectVideo(m);
            });

        }

        /// <summary>
        /// Both subscriptions from SubscribeToMessaging are removed here, keyed by the same sender
        /// types and message names.
        /// </summary>
        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
            MessagingCenter.Unsubscribe<Shared.Plugins.PluginBase, string>(this, "SelectVideo");
            MessagingCenter.Unsubscribe<IControlsHelper, Dictionary<object, object>>(this, "SetVideoPreviewCurrentValue");
        }

        /// <summary>
        /// Expects a dictionary whose first key is a content ID and whose first value is the item
        /// to attach. Example: with {42: folder} and Current.ID equal to 42, the folder is stored
        /// and the folder image is chosen. A different or missing key leaves everything unchanged.
        /// </summary>
        public override void AutoSetCurrentValue(object args)
        {

            if (!(args is Dictionary<object, object> dictionary))
                return;

            if (!dictionary.Any())
                return;

            if (((dynamic)dictionary.Keys.FirstOrDefault() == Current?.ID))
            {
                dynamic item = dictionary.Values.First();

                // The assignments are queued to the main thread, while SetPictureSource runs
                // immediately on the calling thread, so the image can change before AssociatedItem
                // does.
                Device.BeginInvokeOnMainThread(() =>
                {
                    CurrentValue.AssociatedItem = item;
                    CurrentValue.IsAutoConfigurated = true;
                });

                SetPictureSource(item);

            }
        }

        /// <summary>
        /// StorageFolder maps to FolderBigN and CrossFolderInfo maps to FolderUpN. Any other item,
        /// or any exception, gives the film placeholder.
        /// </summary>
        private void SetPictureSource(object item)
        {
            try
            {
                var imagePath = "IControlPreviews.Film_LightGray_100x100.png";

                if (item is Windows.Storage.StorageFolder)
                    imagePath = "AppImages.FolderBigN.png";
                else if (item is CrossFolderInfo)
                    imagePath = "AppImages.FolderUpN.png";

                ImageSourcePath = imagePath;
            }
            catch (Exception)
            {
                ImageSourcePath = "IControlPreviews.Film_LightGray_100x100.png";
            }
        }

        public override void OnCurrentChange(Matrix.Shared.Models.Content oldValue, Matrix.Shared.Models.Content newValue)
        {
            // Records the helper's list item content type as the last content type before the base
            // class handles the change.
            IControlHelperBase.IControlsHelper.LastContentType = CurrentIControlHelper.ListItemContentType;
            base.OnCurrentChange(oldValue, newValue);
        }

        /// <summary>
        /// Acts only when the message text is exactly "SelectVideo" and the current content belongs
        /// to the cell that ICurrentStateService reports as current. A JObject item is
        /// round-tripped through JSON before the helper receives it, and the content ID is then
        /// saved as the last selection.
        /// </summary>
        public void SelectVideo(string message)
        {
            if (message != "SelectVideo")
                return;

            if (Current == null || Current.Cell_ID != App.Container.Resolve<ICurrentStateService>().CurrentCell.ID)
                return;

            var value = CurrentValue.AssociatedItem;

            if (value is Newtonsoft.Json.Linq.JObject)
                value = Newtonsoft.Json.JsonConvert.DeserializeObject<object>(value.ToString());

            CurrentIControlHelper.SelectFromPreview(value);

            CurrentIControlHelper.LastSelectedContentId = Current.ID;
        }
        #endregion

    }

    /// <summary>
    /// Adds no settings beyond ListItemIControlConfiguration.
    /// </summary>
    public class VideoPreviewConfiguration : ListItemIControlConfiguration
    {
        public VideoPreviewConfiguration() { }
    }

    #endregion
}
