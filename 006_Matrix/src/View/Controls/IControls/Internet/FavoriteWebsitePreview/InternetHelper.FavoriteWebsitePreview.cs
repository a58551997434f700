/*
 * View model for a favorite-website list item. When a "DisplayFavorite" message arrives, it points
 * the shared browser view model at the stored website URI. Init makes sure the player service
 * holds a shared InternetHelper and uses it as this item's helper. A second message lets an
 * IControlsHelper replace the associated item of the content whose ID matches. The configuration
 * class adds nothing to its base.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Autofac;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Interfaces.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Matrix.Shared.Resources;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;

namespace Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview
{
    #region "View Model"

    public class FavoriteWebsitePreviewViewModel : ListItemIControlViewModelBase<FavoriteWebsitePreviewConfiguration>
    {
        public ICommand SetCustomConfigurationCommand { get; set; }

        InternetHelper _currentIControlHelper;
        /// <summary>
        /// The setter also assigns IControlHelperBase, so the base class works with the same
        /// helper.
        /// </summary>
        public InternetHelper CurrentIControlHelper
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

        /// <summary>
        /// The query x =&gt; false matches no content, and NoSetCurrent is true.
        /// </summary>
        public FavoriteWebsitePreviewViewModel() : base(x => false, null, true) { }
        public FavoriteWebsitePreviewViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent) {  }

        public FavoriteWebsitePreviewViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query,ViewModel.Includes, ViewModel.NoSetCurrent) { }

        public override void Init()
        {
            // Creates the shared helper only if it is missing. This happens before base.Init, so
            // the helper is already set when base initialization runs.
            if(AppViewModel.App.PlayerService.CurrentInternetHelper == null)
            {
                AppViewModel.App.PlayerService.CurrentInternetHelper = new InternetHelper();
            }
            CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentInternetHelper;

            base.Init();
        }

        void CurrentIControlHelper_Disposed(object sender, EventArgs e)
        {
        }

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
            MessagingCenter.Subscribe<Shared.Plugins.Browser.BrowserPlugin, string>(this, "DisplayFavorite", (s, m) => DisplayFavorite(m));
            MessagingCenter.Subscribe<IControlsHelper, Dictionary<object, object>>(this, "SetFavoriteWebsitePreviewCurrentValue", (s, args) =>
            {
                SetCurrentValue(args);
            });
        }

        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
            MessagingCenter.Unsubscribe<Shared.Plugins.Browser.BrowserPlugin, string>(this, "DisplayFavorite");
            MessagingCenter.Unsubscribe<IControlsHelper, Dictionary<object, object>>(this, "SetFavoriteWebsitePreviewCurrentValue");
        }

        void SetCurrentValue(object args)
        {
            var argsValue = args as Dictionary<object, object>;
            if (argsValue == null)
                return;

            // An empty dictionary is ignored.
            if (!argsValue.Any<KeyValuePair<object, object>>())
                return;

            // Only the first key is compared, through a dynamic runtime comparison with
            // Current.ID. On a match, the first value becomes the associated item and the
            // custom-configuration flag is cleared.
            if ((dynamic)argsValue.Keys.FirstOrDefault() == Current.ID)
            {
                CurrentValue.AssociatedItem = argsValue.Values.First<object>();
                CurrentValue.IsCustomConfigurated = false;
            }
        }

        void DisplayFavorite(string message)
        {
            if (message != "DisplayFavorite") return;

            // Acts only when this item's content belongs to the cell the current state service
            // reports as current.
            if (this.Current == null || this.Current.Cell_ID != App.Container.Resolve<ICurrentStateService>().CurrentCell.ID)
                return;


            // A JObject is converted to WebsitesInfo and stored back, so later calls skip the
            // conversion.
            if (CurrentValue.AssociatedItem is JObject)
            {
                CurrentValue.AssociatedItem = JsonConvert.DeserializeObject<WebsitesInfo>(CurrentValue.AssociatedItem.ToString());
            }
            var wi = CurrentValue.AssociatedItem as WebsitesInfo;
            if (wi != null)
            {
                // Requires the shared helper's CurrentDBrowserVM to be set.
                CurrentIControlHelper.CurrentDBrowserVM.SetCurrentUri(wi.WebsiteUri);
                // Rebroadcasts "DisplayFavorite" with this view model as the sender and no
                // payload.
                MessagingCenter.Send(this, "DisplayFavorite");
            }
        }

        public override void OnCurrentChange(Content oldValue, Content newValue)
        {
            // Records the helper's list-item content type as the last content type before the base
            // class handles the change.
            this.IControlHelperBase.IControlsHelper.LastContentType = CurrentIControlHelper.ListItemContentType;
            base.OnCurrentChange(oldValue, newValue);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }

    #endregion

    public class FavoriteWebsitePreviewConfiguration : ListItemIControlConfiguration
    {
        // Constructor

        public FavoriteWebsitePreviewConfiguration() : base()
        {
        }
    }
}
