/*
 * Keeps one embedded browser control and its view model alive for the internet controls, and
 * reacts to browser plugin and user settings messages. EnsureDBrowser builds the browser and view
 * model and binds them, and the CurrentDBrowser setter keeps the player service's background
 * operation list in step with whichever browser is current. Text reaches the web page in two
 * steps: SaveTextToInject copies the search area's text and arms a flag, and the next grid change
 * focuses the page and injects that text. A YouTube search reads the same search area, URL-encodes
 * its text and hands it to the platform renderer straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.Internet.DBrowser;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.Internet
{
    public class InternetHelper : IControlHelperBase, IEditableListItemsHelper
    {
        private DBrowser.DBrowser currentDBrowser;
        public DBrowser.DBrowser CurrentDBrowser
        {
            get
            {
                return currentDBrowser;
            }
            // Each new non-null browser is added to the background operation list; the previous
            // one is removed from it.
            private set
            {
                // Reassigning the same instance returns here, so a browser is never added to the
                // background list twice.
                if (currentDBrowser == value)
                    return;
                if (currentDBrowser != null)
                    AppViewModel.App.PlayerService.LoadedBackgroundOperationIControls.Remove(currentDBrowser);
                currentDBrowser = value;
                if (value != null)
                    AppViewModel.App.PlayerService.LoadedBackgroundOperationIControls.Add(value);
            }
        }
        public DBrowserViewModel CurrentDBrowserVM { get; private set; }

        /// <summary>
        /// Null when no user settings are loaded, because of the null-conditional access.
        /// </summary>
        public override IEnumerable<object> ListFromUserSettings => UserSettings?.FavoriteWebsites;

        public object CurrentUserSettingsListItem => UserSettings.CurrentWebsite;

        public object BrowserSearchAreaEditor { get; set; }

        public string BrowserSearchAreaEditorText { get; set; }

        /// <summary>
        /// Armed by SaveTextToInject and cleared after an injection, so a grid change injects text
        /// only after an inject request has been received.
        /// </summary>
        private bool canInjectText { get; set; }

        public InternetHelper()
        {
        }

        internal override void Init()
        {
            // The first helper to initialise becomes the player service's shared one, and later
            // instances leave it in place.
            if (AppViewModel.App.PlayerService.CurrentInternetHelper == null)
                AppViewModel.App.PlayerService.CurrentInternetHelper = this;
            // The browser and its view model exist before base.Init is called.
            EnsureDBrowser();
            ListItemContentType = "Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview.FavoriteWebsitePreview";

            PlayerViewModel.GridChanged += PlayerViewModel_GridChanged;

            base.Init();
        }

        /// <summary>
        /// Runs on every grid change but does nothing unless an inject request armed canInjectText.
        /// It waits 500 ms, focuses the web view when the renderer supports it, and then pushes the
        /// saved text through the platform text injector. The flag is cleared only after the
        /// injection finishes.
        /// </summary>
        private async void PlayerViewModel_GridChanged(object sender, string e)
        {
            if (!canInjectText)
                return;
            await Task.Delay(500);
            var injector = DependencyService.Get<ItextInjector>();
            string str = BrowserSearchAreaEditorText;
            (CurrentDBrowser.LastPlatformRendererInstance as IControlBrowserPlatformRenderer)?.WebFocus();
            await injector.Inject(str, "PushText");
            canInjectText = false;
        }

        /// <summary>
        /// Idempotent: each part is created only when it is missing. The binding is reset only when
        /// it points elsewhere, as after SetDBrowserToNull, when both parts are rebuilt.
        /// </summary>
        public void EnsureDBrowser()
        {
            if (CurrentDBrowser == null)
                CurrentDBrowser = new DBrowser.DBrowser();
            if (CurrentDBrowserVM == null)
                CurrentDBrowserVM = new DBrowserViewModel();
            if (CurrentDBrowser?.BindingContext != CurrentDBrowserVM)
                CurrentDBrowser.BindingContext = CurrentDBrowserVM;
        }

        /// <summary>
        /// The binding is cleared before the setter drops the browser from the background list. A
        /// later EnsureDBrowser rebuilds both the browser and its view model.
        /// </summary>
        public void SetDBrowserToNull()
        {
            CurrentDBrowser.BindingContext = null;
            CurrentDBrowser = null;
            CurrentDBrowserVM = null;
        }

        /// <summary>
        /// Plugin messages drive paging through favorite websites, YouTube search, text injection
        /// and clearing of the editor. Settings messages carry a KeyValuePair of item and int and
        /// pass favorite website additions, removals and edits on to this helper.
        /// </summary>
        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
            MessagingCenter.Subscribe<Shared.Plugins.Browser.BrowserPlugin, string>
                (this, "ShowNextFavoriteWebsites", (s, m) => { NextItems(m); }, null);
            MessagingCenter.Subscribe<Shared.Plugins.Browser.BrowserPlugin, string>
                (this, "ShowPreviousFavoriteWebsites", (s, m) => { PreviousItems(m); }, null);
            MessagingCenter.Subscribe<Shared.Plugins.Browser.BrowserPlugin, string>
                (this, "YT_StartSearch", (s, m) => { YouTubeStartSearch(); }, null);
            MessagingCenter.Subscribe<Shared.Plugins.Browser.BrowserPlugin, string>
                (this, "BP_InjectTextIntoDBrowser", (s, m) => { SaveTextToInject(); }, null);
            MessagingCenter.Subscribe<Shared.Plugins.Browser.BrowserPlugin, string>
                (this, "BP_DeleteTextSearchArea", (s, m) => { DeleteSearchAreaEditor(); }, null);
            MessagingCenter.Subscribe<UserSettings, KeyValuePair<object, int>>
                (this, "FavoriteWebsiteAddedFromSettings", (sender, args) => { AddAddedItemFromSettings(args); }, null);
            MessagingCenter.Subscribe<UserSettings, KeyValuePair<object, int>>
                (this, "FavoriteWebsiteRemovedFromSettings", (sender, args) => { AddRemovedItemFromSettings(args); }, null);
            MessagingCenter.Subscribe<UserSettings, KeyValuePair<object, int>>
                (this, "FavoriteWebsiteEditedFromSettings", (sender, args) => { SetSingleConfigurationFromSettings(args); }, null);
        }

        /// <summary>
        /// Each unsubscribe must use the same sender type, argument type and message name as its
        /// subscribe, otherwise MessagingCenter keeps the old subscription.
        /// </summary>
        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
            MessagingCenter.Unsubscribe<Matrix.Shared.Plugins.Browser.BrowserPlugin, string>(this, "ShowNextFavoriteWebsites");
            MessagingCenter.Unsubscribe<Matrix.Shared.Plugins.Browser.BrowserPlugin, string>(this, "ShowPreviousFavoriteWebsites");
            MessagingCenter.Unsubscribe<Matrix.Shared.Plugins.Browser.BrowserPlugin, string>(this, "YT_StartSearch");
            MessagingCenter.Unsubscribe<Matrix.Shared.Plugins.Browser.BrowserPlugin, string>(this, "BP_InjectTextIntoDBrowser");
            MessagingCenter.Unsubscribe<Matrix.Shared.Plugins.Browser.BrowserPlugin, string>(this, "BP_DeleteTextSearchArea");
            MessagingCenter.Unsubscribe<UserSettings, KeyValuePair<object, int>>(this, "FavoriteWebsiteAddedFromSettings");
            MessagingCenter.Unsubscribe<UserSettings, KeyValuePair<object, int>>(this, "FavoriteWebsiteRemovedFromSettings");
            MessagingCenter.Unsubscribe<UserSettings, KeyValuePair<object, int>>(this, "FavoriteWebsiteEditedFromSettings");
        }

        /// <summary>
        /// URL-encoded for the query string, spaces as '+': "lo fi beats" gives "lo+fi+beats", "C#"
        /// gives "C%23". Null gives an empty string.
        /// </summary>
        private string YoutubeConverterText(string message)
        {
            string convertedMessage = String.Empty;
            if (message != null)
                convertedMessage = System.Net.WebUtility.UrlEncode(message);
            return convertedMessage;
        }

        /// <summary>
        /// Drops only the editor reference, so BrowserSearchAreaEditorText keeps its last value.
        /// </summary>
        private void DeleteSearchAreaEditor()
        {
            BrowserSearchAreaEditor = null;
        }

        /// <summary>
        /// Does nothing unless the browser has a platform renderer implementing
        /// IControlBrowserPlatformRenderer and a content manager currently shows a
        /// BrowserSearchArea. The first match supplies the text. The injection itself waits for the
        /// next grid change.
        /// </summary>
        private void SaveTextToInject()
        {
            if (CurrentDBrowser?.LastPlatformRendererInstance is IControlBrowserPlatformRenderer platformRenderer)
            {
                var searchAreaManagers = AppViewModel.App.PlayerService.CurrentContentManagers.Where(x => x.CurrentContent.ContentType == "Matrix.View.Controls.IControls.Internet.BrowserSearchArea.BrowserSearchArea");
                var searchAreaManager = searchAreaManagers.FirstOrDefault();
                if (searchAreaManager is ContentManager contentManager)
                {
                    BrowserSearchAreaEditorText = (contentManager.CurrentControl as BrowserSearchArea.BrowserSearchArea).CurrentText;
                    canInjectText = true;
                }
            }
        }

        /// <summary>
        /// Unlike SaveTextToInject, the search starts whenever the renderer is present. With no
        /// search area on screen it is sent with an empty string. Typed text "lo fi" is sent as
        /// "lo+fi".
        /// </summary>
        private void YouTubeStartSearch()
        {
            if (CurrentDBrowser?.LastPlatformRendererInstance is IControlBrowserPlatformRenderer platformRenderer)
            {
                string convertedText = String.Empty;
                var searchAreaManagers = AppViewModel.App.PlayerService.CurrentContentManagers.Where(x => x.CurrentContent.ContentType == "Matrix.View.Controls.IControls.Internet.BrowserSearchArea.BrowserSearchArea");
                var searchAreaManager = searchAreaManagers.FirstOrDefault();
                if (searchAreaManager is ContentManager contentManager)
                {
                    BrowserSearchAreaEditorText = (contentManager.CurrentControl as BrowserSearchArea.BrowserSearchArea).CurrentText;
                    convertedText = YoutubeConverterText(BrowserSearchAreaEditorText);
                }
                platformRenderer.StartSearch(SearchType.Youtube, convertedText);
            }
        }

        /// <summary>
        /// Removing the handler before adding it leaves exactly one UserSettingsViewClosed
        /// subscription, however often this runs.
        /// </summary>
        private void UserDB_FavoriteWebsiteManaged(object sender, Shared.Utility.ItemEventArgs e)
        {
            Matrix.ViewModels.UserSettingsViewModel.UserSettingsViewClosed -= UserSettingsViewModel_UserSettingsViewClosed;
            Matrix.ViewModels.UserSettingsViewModel.UserSettingsViewClosed += UserSettingsViewModel_UserSettingsViewClosed;
        }

        /// <summary>
        /// The browser is disposed before it is set to null. The null assignment then removes it
        /// from the background list through the setter.
        /// </summary>
        public override void Dispose()
        {
            CurrentDBrowser?.Dispose();
            CurrentDBrowser = null;
            PlayerViewModel.GridChanged -= PlayerViewModel_GridChanged;
            base.Dispose();
        }
    }
}
