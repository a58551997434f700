/*
 * Shows a preview image for one picture list item and passes selections on to a PicturesHelper
 * shared through the player service. Init fetches that helper, creating it if needed, and also
 * exposes it as IControlHelperBase. A "SetPicturePreviewCurrentValue" message carries a
 * dictionary; when its first key equals the current content's ID, its value becomes the associated
 * item and the preview image is loaded from it. A later "SelectPicture" message hands that
 * associated item to the helper, but only if this preview's content belongs to the current cell.
 */
using Autofac;

using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;

using Windows.Storage;

using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.Multimedia.Pictures.PicturePreview
{
    public class PicturePreviewViewModel : ListItemIControlViewModelBase<PicturePreviewConfiguration>
    {
        /// <summary>
        /// The setter also assigns this helper to the base IControlHelperBase, keeping both
        /// references the same.
        /// </summary>
        private PicturesHelper _currentIControlHelper;
        private ImageSource _pictureSource;

        public PicturesHelper CurrentIControlHelper
        {
            get => _currentIControlHelper;
            set
            {
                if (_currentIControlHelper == value)
                    return;

                _currentIControlHelper = value;
                IControlHelperBase = value;
            }
        }

        public ImageSource PictureSource
        {
            get => _pictureSource;
            set
            {
                // The previous value is captured first so that OnPropertyChanged receives the old
                // source.
                var oldValue = _pictureSource;
                if (_pictureSource == value)
                    return;

                _pictureSource = value;
                OnPropertyChanged(oldValue, nameof(PictureSource));
            }
        }

        /// <summary>
        /// Uses a query that matches no content, with NoSetCurrent set to true.
        /// </summary>
        public PicturePreviewViewModel() : base(x => false, NoSetCurrent: true)
        {
        }

        public PicturePreviewViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null,
            bool NoSetCurrent = false)
            : base(query, Includes, NoSetCurrent) {
        }

        /// <summary>
        /// Copies query, includes and NoSetCurrent from another view model.
        /// </summary>
        public PicturePreviewViewModel(ViewModelBase<Content> ViewModel)
            : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent) {
        }

        public override void Init() {
            // The helper is created once and then shared by every preview through the player
            // service.
            if (AppViewModel.App.PlayerService.CurrentPicturesHelper == null)
                AppViewModel.App.PlayerService.CurrentPicturesHelper = new PicturesHelper();

            CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentPicturesHelper;

            base.Init();
        }

        public override void SubscribeToMessaging() {
            base.SubscribeToMessaging();
            MessagingCenter.Subscribe<IControlsHelper, Dictionary<object, object>>(this, "SetPicturePreviewCurrentValue", (s, args) =>
            {
                AutoSetCurrentValue(args);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "SelectPicture", (s, m) =>
            {
                SelectPicture(m);
            });
        }

        public override void UnsubscribeFromMessaging() {
            base.UnsubscribeFromMessaging();
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "SelectPicture");
            MessagingCenter.Unsubscribe<IControlsHelper, Dictionary<object, object>>(this, "SetPicturePreviewCurrentValue");
        }

        public override void OnCurrentChange(Content oldValue, Content newValue) {
            // Records the helper's list item content type as the last content type before the base
            // change handling runs.
            IControlHelperBase.IControlsHelper.LastContentType = CurrentIControlHelper.ListItemContentType;
            base.OnCurrentChange(oldValue, newValue);
        }

        public override void AutoSetCurrentValue(object args) {
            // Input that is not a dictionary, or an empty dictionary, is ignored.
            if (!(args is Dictionary<object, object> argsDic))
                return;

            if (!argsDic.Any())
                return;

            // Only the first entry counts; the dynamic comparison is resolved on the key's runtime
            // type, so a boxed key such as 5 matches an ID of 5.
            if ((dynamic)argsDic.FirstOrDefault().Key == Current?.ID)
            {
                var item = argsDic.First().Value;

                CurrentValue.AssociatedItem = item;

                // Marks the associated item as having been set automatically rather than by the
                // user.
                CurrentValue.IsAutoConfigurated = true;

                SetPictureSource(item);
            }
        }

        /// <summary>
        /// Any exception, including one from opening the file stream, ends with PictureSource set
        /// to null.
        /// </summary>
        private async void SetPictureSource(object item) {
            try
            {
                ImageSource imgSrc = default;

                if (item is StorageFile sf)
                {
                    // The stream is opened once, and the ImageSource factory returns that same
                    // stream each time it is called.
                    var stream = await sf.OpenStreamForReadAsync();

                    if (stream != null)
                        imgSrc = ImageSource.FromStream(() => stream);
                }
                else if (item is CrossFileInfo cfi)
                {
                    // Uses the stream already held by the file info; when that stream is null, the
                    // source stays null.
                    if (cfi.FileStream != null)
                        imgSrc = ImageSource.FromStream(() => cfi.FileStream);

                }
                else if (item is StorageFolder)
                {
                    // Folders get embedded icons instead of file content, with a different icon
                    // for each folder type.
                    imgSrc = ImageSource.FromResource("Matrix.Resources.Images.AppImages.FolderBigN.png");
                }
                else if (item is CrossFolderInfo)
                {
                    imgSrc = ImageSource.FromResource("Matrix.Resources.Images.AppImages.FolderUpN.png");
                }


                // An item of any other type leaves imgSrc at its default of null, which clears the
                // preview.
                PictureSource = imgSrc;
            }
            catch (Exception)
            {
                PictureSource = null;
            }

        }

        public void SelectPicture(string message) {
            // Acts only when the payload equals the message name itself.
            if (message != "SelectPicture")
                return;

            var currentContent = App.Container.Resolve<ICurrentStateService>().CurrentCell;
            // Only the preview whose content's Cell_ID equals the current cell's ID handles the
            // selection; every other preview returns.
            if (this.Current == null || this.Current.Cell_ID != currentContent.ID)
                return;

            var selectedVal = CurrentValue.AssociatedItem;
            // A JObject is converted by serialising it to text and deserialising that text as
            // object before it is passed to the helper.
            if (selectedVal is JObject)
                selectedVal = JsonConvert.DeserializeObject<object>(selectedVal.ToString());

            CurrentIControlHelper.SelectFromPreview(selectedVal);

            // Recorded after the helper's selection, so the helper knows which content made the
            // last selection.
            CurrentIControlHelper.LastSelectedContentId = Current.ID;
        }
    }
}
