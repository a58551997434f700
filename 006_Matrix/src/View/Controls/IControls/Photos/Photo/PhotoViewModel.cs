/*
 * View model for one photo list item, sharing one PhotosHelper stored on the player service. Init
 * creates that helper if needed and attaches it before base initialization. A "SelectPhoto"
 * message copies this item's associated photo and content ID into the helper. A
 * "SetPhotoCurrentValue" message sets the associated item when its first key matches the current
 * content's ID. Each content change records the helper's list item type as the last content type.
 */
using Autofac;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.Photos.Photo
{
    public class PhotoViewModel : ListItemIControlViewModelBase<PhotoConfiguration>
    {
        private PhotosHelper _currentIControlHelper;
        public PhotosHelper CurrentIControlHelper
        {
            get { return _currentIControlHelper; }
            set
            {
                // Assigning the same instance does nothing. A new helper is also stored in the
                // base IControlHelperBase, so base-class code works with the same object.
                if (_currentIControlHelper == value) return;
                _currentIControlHelper = value;
                IControlHelperBase = value;
            }
        }

        /// <summary>
        /// The parameterless form passes a query that matches no content, no includes, and true for
        /// NoSetCurrent.
        /// </summary>
        public PhotoViewModel() : base(x => false, null, true)
        {
        }

        public PhotoViewModel(
            Expression<Func<Content, bool>> query = null,
            Includes<Content> Includes = null,
            bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {
        }

        public PhotoViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }

        #region Lifecycle methods
        public override void Init()
        {
            // The first photo item creates the helper and later items reuse it, so they share the
            // selected photo and the last selecting item.
            if (AppViewModel.App.PlayerService.CurrentPhotosHelper == null)
            {
                AppViewModel.App.PlayerService.CurrentPhotosHelper = new PhotosHelper();
            }
            CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentPhotosHelper;
            // The helper is assigned first, so anything base.Init triggers already sees it.
            base.Init();
        }

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
            MessagingCenter.Subscribe<PluginBase, string>(this, "SelectPhoto", SetCurrentPhoto);
            MessagingCenter.Subscribe<IControlsHelper, Dictionary<object, object>>(this, "SetPhotoCurrentValue", (s, args) => { SetCurrentValue(args); });
        }
        
        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "SelectPhoto");
            MessagingCenter.Unsubscribe<IControlsHelper, Dictionary<object, object>>(this, "SetPhotoCurrentValue");
        }
        #endregion

        private void SetCurrentValue(object args)
        {
            if (!(args is Dictionary<object, object> valuesDictionary)) return;
            if (!valuesDictionary.Any()) return;

            // Only the first entry is checked. For example, with { 42: item } and Current.ID 42,
            // the item becomes the associated item and custom configuration is cleared. The
            // dynamic cast lets a boxed key compare by value with the ID.
            if ((dynamic)valuesDictionary.Keys.FirstOrDefault() == Current.ID)
            {
                CurrentValue.AssociatedItem = valuesDictionary.First().Value;
                CurrentValue.IsCustomConfigurated = false;
            }
        }

        public void SetCurrentPhoto(PluginBase arg1, string arg2)
        {
            var currentState = App.Container.Resolve<ICurrentStateService>();
            // Ignores the message unless this item's content belongs to the current cell, so only
            // that cell's photo item updates the shared helper.
            if (Current == null || Current.Cell_ID != currentState.CurrentCell.ID) return;

            CurrentIControlHelper.CurrentPhoto = CurrentValue.AssociatedItem;
            // Recording the content ID marks which item made the latest selection.
            CurrentIControlHelper.LastSelectedContentId = Current.ID;
        }

        public override void OnCurrentChange(Content oldValue, Content newValue)
        {
            base.OnCurrentChange(oldValue, newValue);
            // Runs after the base update, copying the helper's list item type into the shared
            // IControlsHelper.
            IControlHelperBase.IControlsHelper.LastContentType = CurrentIControlHelper.ListItemContentType;
        }

        #region IDispose

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
