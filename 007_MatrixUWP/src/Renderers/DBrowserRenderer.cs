/*
 * Connects a cross-platform browser element to one WebView2 that all renderer instances share
 * through App.MainWebView, and drives that view from string messages sent by plugins.
 * OnElementChanged takes the element and its view model and calls Init, which creates or reuses
 * the view, hooks its events and subscribes to the messages. It then navigates to the view model's
 * saved address and puts the view into the element's content. Each message ends in Navigate, in a
 * scroll script run in the page, in injected key presses, or in a call to a named function in the
 * page's script. Navigation events check site consent, pick a user agent, hand non-web schemes to
 * other apps and, after each load, inject the view model's scripts chosen by address. The static
 * owner field lets only the renderer that last ran Init close and clear the shared view when it is
 * disposed.
 */
using Matrix.Helpers;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Plugins.Browser;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.Internet.DBrowser;
using Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;
using System.Linq;
using Windows.UI.Input.Preview.Injection;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Xamarin.Forms.Platform.UWP;
using XF = Xamarin.Forms;

[assembly: ExportRenderer(typeof(DBrowser), typeof(Matrix.UWP.Renderers.DBrowserRenderer))]

namespace Matrix.UWP.Renderers
{
    public partial class DBrowserRenderer : Xamarin.Forms.Platform.UWP.VisualElementRenderer<DBrowser, Windows.UI.Xaml.Controls.Panel>, IControlBrowserPlatformRenderer
    {
        #region Properties

        /// <summary>
        /// Created once, on the first Init, and set to null again in CustomDispose.
        /// </summary>
        private Windows.UI.Input.Preview.Injection.InputInjector Injector {  get; set; }
		/// <summary>
		/// Null while there is no shared view or it has no source yet; it is read fresh from the
		/// shared view on each access, so it follows whatever page that view now shows.
		/// </summary>
		private string absoluteUri => App.MainWebView?.Source?.AbsoluteUri;
		/// <summary>
		/// Read from the core of the shared view, so it is null until EnsureCoreWebView2Async has
		/// completed.
		/// </summary>
		private string webPageTitle => App.MainWebView?.CoreWebView2?.DocumentTitle;

        /// <summary>
        /// The element currently attached; it is replaced on each OnElementChanged that carries a
        /// new element.
        /// </summary>
        private DBrowser _browserControl { get; set; }
        /// <summary>
        /// Taken from the new element's BindingContext; it is null when that context is of another
        /// type, and several handlers check for that.
        /// </summary>
        private DBrowserViewModel _browserVM { get; set; }

		/// <summary>
		/// A new GUID is assigned in the constructor, so each renderer instance has its own id.
		/// </summary>
		public string RendererId { get; set; }

        private long _sourceCallbackToken { get; set; } // Unique token for unregistering the WebView2 source change callback

        // The renderer whose Init last took the shared view: only it releases the view when it is disposed.
        private static DBrowserRenderer _webViewOwner;

		#endregion

		public DBrowserRenderer()
		{
			RendererId = Guid.NewGuid().ToString();
		}

		#region Methods

		/// <summary>
		/// async void, so OnElementChanged does not wait for it: the caller continues once the
		/// first await below yields, and the event hooks and message subscriptions are set up only
		/// after the core is ready.
		/// </summary>
		public async void Init()
		{
            // The ??= keeps one injector across repeated Init calls on the same renderer.
            Injector ??= InputInjector.TryCreate();

            // The view is created only when no other renderer has left one behind; otherwise the
            // existing view and its history are reused.
            App.MainWebView ??= new Microsoft.UI.Xaml.Controls.WebView2();
            // Set before the await so that a renderer disposed in the meantime sees it no longer
            // owns the view and does not close it.
            _webViewOwner = this;

			// HookEvents below attaches handlers to CoreWebView2, which stays null until this
			// completes, so the hooks must come after it.
			await App.MainWebView.EnsureCoreWebView2Async();

			#region WebView Preparations

			// Lets the view keep or take focus even while disabled, which WebFocus relies on when
			// it sets focus programmatically.
			App.MainWebView.AllowFocusWhenDisabled = true;
			App.MainWebView.AllowFocusOnInteraction = true;

			// Attach the source changed event
			_sourceCallbackToken = App.MainWebView.RegisterPropertyChangedCallback(Microsoft.UI.Xaml.Controls.WebView2.SourceProperty, SourceChangedCallback);

			#endregion

			// The search bar may be missing, for example when Init runs before any element is
			// attached.
			if (_browserControl != null && _browserControl.UpperSearchBar != null)
			{
				_browserControl.UpperSearchBar.SearchCommand = new Xamarin.Forms.Command(() => SearchFromBar("BP_SearchFromSearchBar", _browserControl.UpperSearchBar.Text));
			}

			// The handlers attached here are removed by UnhookEvents; the two must list the same
			// handlers.
			HookEvents();

			// Each subscription takes this renderer as subscriber, and UnsubscribeFromMessaging
			// removes them under the same message names and sender types.
			SubscribeToMessaging();
		}
		/// <summary>
		/// async void override: the framework does not wait for it, and none of its work, including
		/// the base call, starts until the user change has completed.
		/// </summary>
		protected override async void OnElementChanged(Xamarin.Forms.Platform.UWP.ElementChangedEventArgs<DBrowser> e)
		{
			await UserViewModel.WaitForUserChangeCompletion();

			base.OnElementChanged(e);

			// A non-null old element means the renderer is being moved to another element, so the
			// previous message and event hooks are dropped first, and Init adds them again below.
			if (e.OldElement != null)
			{
                #region Safety Clean Up

                UnsubscribeFromMessaging();
				UnhookEvents();

				// Resets the shared size and offset of the browser area in the app view model to
				// zero while the old element goes away.
				AppViewModel.App.DBrowserSize = new XF.Size(0, 0);
                AppViewModel.App.DBrowserOffset = new XF.Point(0, 0);

                #endregion
            }

            var newElement = e.NewElement;
            if (newElement != null)
            {
                _browserControl = newElement;

                _browserVM = e.NewElement.BindingContext as DBrowserViewModel;

                #region Fill the WebView's content

                // Not awaited, because Init is async void: the lines below can run before the core
                // is ready, and Navigate waits for the core itself.
                Init();

				// Only on a first attach: the saved address is loaded, unless the shared view
				// already shows that exact address, which avoids reloading a page a previous
				// renderer left open.
				if (e.OldElement == null)
				{
					// Compares the saved address with the view's Source as text; an exact match
					// skips the navigation.
					if (!string.IsNullOrEmpty(_browserVM?.CurrentUri))
					{
						if (_browserVM?.CurrentUri != App.MainWebView?.Source?.ToString())

							Navigate(_browserVM.CurrentUri);
					}

					// Check and remove any previous error state
					if (_browserVM?.HasErrors is true)
					{
						if (_browserVM.CheckWebsiteConsent(absoluteUri))
							_browserControl.RemoveErrorView();
					}
				}

                // Null when no shared view exists, in which case the content is set to null.
                var viewElement = ToView();

                _browserControl.IControlView.Content = viewElement;

				// Stores this renderer on the element so code holding the element can reach the
				// renderer that serves it.
				newElement.LastPlatformRendererInstance = this;

                #endregion
            }
        }

		/// <summary>
		/// Every message that carries a string passes it as m. For the cursor and page messages
		/// ExecuteBrowserPlugin switches on that string, and for the Fb_ and YT_ messages the
		/// navigation methods do too, so the sender's string, not the message name, picks the
		/// action.
		/// </summary>
		public void SubscribeToMessaging()
		{
			XF.MessagingCenter.Subscribe<PluginBase>(this, "SetFocus", (sender) => { WebFocus(); });
			// "DisplayFavorite" is a marker value: Navigate swaps it for the view model's
			// CurrentUri, so the favorite set there beforehand is the page that gets loaded.
			XF.MessagingCenter.Subscribe<FavoriteWebsitePreviewViewModel>(this, "DisplayFavorite", (sender) => { Navigate("DisplayFavorite"); });

			// HomePage ignores the string and loads the home page saved in the user settings.
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "BP_HomePage", (sender, m) => { HomePage(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "BP_NavigateTo", (sender, args) => { Navigate(args); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "BP_NavigateBack", (sender, m) => { PageBack(); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "BP_NavigateForward", (sender, m) => { PageForward(); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "BP_Refresh", (sender, m) => { RefreshPage(); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "BP_SearchFromSearchBar", (sender, m) => { SearchFromBar(m); });

			// Cursor and Back/Forward (Next, Previous links) Commands
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "CursorDown", (sender, m) => { ExecuteBrowserPlugin(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "CursorUp", (sender, m) => { ExecuteBrowserPlugin(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "PageDown", (sender, m) => { ExecuteBrowserPlugin(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "PageUp", (sender, m) => { ExecuteBrowserPlugin(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "PageEnd", (sender, m) => { ExecuteBrowserPlugin(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "PageStart", (sender, m) => { ExecuteBrowserPlugin(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Tab", (sender, m) => { ExecuteBrowserPlugin(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "BackTab", (sender, m) => { ExecuteBrowserPlugin(m); });

			#region Plugin Commands (Social Platforms)

			// Instagram
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_NextPost", (sender, m) => { executeJavascriptFunction("asyncMoveOnToTheNextPost()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_PreviousPost", (sender, m) => { executeJavascriptFunction("asyncMoveOnToThePreviousPost()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_CarouselSwipeRight", (sender, m) => { executeJavascriptFunction("asyncClickTheRightArrowOfTheCarousel()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_CarouselSwipeLeft", (sender, m) => { executeJavascriptFunction("asyncClickTheLeftArrowOfTheCarousel()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_Like", (sender, m) => { executeJavascriptFunction("asyncLikeThePost()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_Comment", (sender, m) => { executeJavascriptFunction("asyncPressCommentSection()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_PublishComment", (sender, m) => { executeJavascriptFunction("asyncPublicComment()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_SharePost", (sender, m) => { executeJavascriptFunction("asyncShareThePost()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_RightContact", (sender, m) => { executeJavascriptFunction("asyncGoToTheRightProfile()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_ContactDown", (sender, m) => { executeJavascriptFunction("asyncGoToProfileBelow()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_ContactLeft", (sender, m) => { executeJavascriptFunction("asyncGoToTheLeftProfile()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_ContactUp", (sender, m) => { executeJavascriptFunction("asyncGoToTheProfileAbove()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_SelectContact", (sender, m) => { executeJavascriptFunction("selectTheProfileToShare()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_SendPost", (sender, m) => { executeJavascriptFunction("sendTheSharedPost()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_OpenSelectedStory", (sender, m) => { executeJavascriptFunction("clickHighlightedStory()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_SelectNextProfileStory", (sender, m) => { executeJavascriptFunction("asyncGoToNextExternalStory()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_SelectPreviousProfileStory", (sender, m) => { executeJavascriptFunction("asyncGoToPreviousExternalStory()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_GoToNextProfileStory", (sender, m) => { executeJavascriptFunction("asyncGoToTheNextProfileStory()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_GoToPreviousProfileStory", (sender, m) => { executeJavascriptFunction("asyncGoToThePreviousProfileStory()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_GoToNextStoryCurrentProfile", (sender, m) => { executeJavascriptFunction("asyncGoNextStoryCurrentProfile()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_GoToPreviousStoryCurrentProfile", (sender, m) => { executeJavascriptFunction("asyncGoPreviousStoryCurrentProfile()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_PauseOrPlayStory", (sender, m) => { executeJavascriptFunction("asyncClickThePlayOrPauseButton()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Social_Instagram_LikeOrUnlikeStory", (sender, m) => { executeJavascriptFunction("asyncLikeOrDislikeTheCurrentStory()"); });

			// Facebook
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Fb_Home", (sender, m) => { FacebookNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Fb_Timeline", (sender, m) => { FacebookNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Fb_Friends", (sender, m) => { FacebookNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Fb_Notifications", (sender, m) => { FacebookNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Fb_Settings", (sender, m) => { FacebookNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Fb_Marketplace", (sender, m) => { FacebookNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Fb_Groups", (sender, m) => { FacebookNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Fb_Games", (sender, m) => { FacebookNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Fb_Events", (sender, m) => { FacebookNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Fb_Memories", (sender, m) => { FacebookNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Fb_SavedElements", (sender, m) => { FacebookNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Fb_Messenger", (sender, m) => { FacebookNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Fb_Activity_Log", (sender, m) => { FacebookNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Fb_About", (sender, m) => { FacebookNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "Fb_Terms", (sender, m) => { FacebookNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "FacebookNextFeed", (sender, m) => { executeJavascriptFunction("asyncGoToNextPost()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "FacebookPreviousFeed", (sender, m) => { executeJavascriptFunction("asyncGoToPreviousPost()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "FacebookComment", (sender, m) => { executeJavascriptFunction("asyncComment()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "FacebookShare", (sender, m) => { executeJavascriptFunction("asyncPressShare()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "FacebookLike", (sender, m) => { executeJavascriptFunction("asyncPressLike()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "FacebookPublishPost", (sender, m) => { executeJavascriptFunction("publicPost()"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "FacebookNewStatus", (sender, m) => { executeJavascriptFunction("createPost()"); });

			// YouTube
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "YT_Home", (sender, m) => { YouTubeNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "YT_Shorts", (sender, m) => { YouTubeNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "YT_WatchLater", (sender, m) => { YouTubeNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "YT_LikedVideos", (sender, m) => { YouTubeNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "YT_Trending", (sender, m) => { YouTubeNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "YT_Subscriptions", (sender, m) => { YouTubeNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "YT_Library", (sender, m) => { YouTubeNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "YT_History", (sender, m) => { YouTubeNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "YT_Settings", (sender, m) => { YouTubeNavigations(m); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "YT_Login", (sender, m) => { YouTubeNavigations(m); });

			// Selectable Links
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "BP_LinkUp", (sender, m) => { executeJavascriptFunction("navigate('up')"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "BP_LinkDown", (sender, m) => { executeJavascriptFunction("navigate('down')"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "BP_LinkLeft", (sender, m) => { executeJavascriptFunction("navigate('left')"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "BP_LinkRight", (sender, m) => { executeJavascriptFunction("navigate('right')"); });
			XF.MessagingCenter.Subscribe<BrowserPlugin, string>(this, "BP_SelectLink", (sender, m) => { executeJavascriptFunction("navigate('enter')"); });
			#endregion
		}
		/// <summary>
		/// async void: callers go on at once, and every failure, including a null CoreWebView2
		/// before the core is ready, is caught here and only written to the debug output. The
		/// script's result is discarded.
		/// </summary>
		async void executeJavascriptFunction(string javascriptFunction)
		{
			try
			{
				await App.MainWebView.CoreWebView2.ExecuteScriptAsync(javascriptFunction);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error: " + ex.Message);
			}
		}
		/// <summary>
		/// Needs both App.MainWebView and its CoreWebView2 to be non-null, which Init ensures by
		/// awaiting the core before calling it.
		/// </summary>
		void HookEvents()
		{
			LostFocus += DBrowserRenderer_LostFocus;
			LosingFocus += DBrowserRenderer_LosingFocus;
			App.MainWebView.NavigationStarting += MainWebView_NavigationStarting;
			App.MainWebView.NavigationCompleted += MainWebView_NavigationCompleted;
			App.MainWebView.WebMessageReceived += MainWebView_WebMessageReceived;
			App.MainWebView.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
			App.MainWebView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
		}

		/// <summary>
		/// The renderer's own focus handlers are removed first, since they do not depend on the
		/// view. A missing view or core ends the method early, leaving the later handlers in place
		/// because they are attached to objects that are missing.
		/// </summary>
		void UnhookEvents()
		{
			LostFocus -= DBrowserRenderer_LostFocus;
			LosingFocus -= DBrowserRenderer_LosingFocus;
			if (App.MainWebView == null)
				return;
			App.MainWebView.NavigationStarting -= MainWebView_NavigationStarting;
			App.MainWebView.NavigationCompleted -= MainWebView_NavigationCompleted;
			App.MainWebView.WebMessageReceived -= MainWebView_WebMessageReceived;
			if (App.MainWebView.CoreWebView2 == null)
				return;
			App.MainWebView.CoreWebView2.NavigationStarting -= CoreWebView2_NavigationStarting;
			App.MainWebView.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
		}

		/// <summary>
		/// Must use the same sender types and message names as SubscribeToMessaging; a name missing
		/// here leaves its handler subscribed for this renderer.
		/// </summary>
		public void UnsubscribeFromMessaging()
		{
			XF.MessagingCenter.Unsubscribe<PluginBase>(this, "SetFocus");
			XF.MessagingCenter.Unsubscribe<FavoriteWebsitePreviewViewModel>(this, "DisplayFavorite");

			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "BP_HomePage");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "BP_NavigateTo");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "BP_NavigateBack");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "BP_NavigateForward");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "BP_Refresh");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "BP_SearchFromSearchBar");

			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "CursorDown");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "CursorUp");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "PageDown");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "PageUp");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "PageEnd");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "PageStart");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Tab");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "BackTab");

			#region Plugin Commands (Social Platforms)

			// Instagram
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_NextPost");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_PreviousPost");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_CarouselSwipeRight");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_CarouselSwipeLeft");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_Like");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_Comment");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_PublishComment");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_SharePost");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_RightContact");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_ContactDown");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_ContactLeft");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_ContactUp");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_SelectContact");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_SendPost");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_OpenSelectedStory");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_SelectNextProfileStory");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_SelectPreviousProfileStory");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_GoToNextProfileStory");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_GoToPreviousProfileStory");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_GoToNextStoryCurrentProfile");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_GoToPreviousStoryCurrentProfile");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_PauseOrPlayStory");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Social_Instagram_LikeOrUnlikeStory");

			// Facebook
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Fb_Home");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Fb_Timeline");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Fb_Friends");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Fb_Notifications");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Fb_Settings");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Fb_Marketplace");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Fb_Groups");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Fb_Games");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Fb_Events");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Fb_Memories");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Fb_SavedElements");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Fb_Messenger");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Fb_Activity_Log");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Fb_About");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "Fb_Terms");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "FacebookNextFeed");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "FacebookPreviousFeed");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "FacebookComment");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "FacebookShare");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "FacebookLike");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "FacebookPublishPost");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "FacebookNewStatus");

			// YouTube
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "YT_Home");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "YT_Shorts");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "YT_WatchLater");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "YT_LikedVideos");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "YT_Trending");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "YT_Subscriptions");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "YT_Library");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "YT_History");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "YT_Settings");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "YT_Login");

			// Selectable Links
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "BP_LinkUp");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "BP_LinkDown");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "BP_LinkLeft");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "BP_LinkRight");
			XF.MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "BP_SelectLink");
			#endregion
		}

		/// <summary>
		/// Called after every load, before each scroll or key action and whenever the renderer
		/// loses focus, so keyboard input keeps going to the page.
		/// </summary>
		public void WebFocus()
		{
			// Error Prevention: Unable to set focus
			if (XF.Application.Current.MainPage.IsBusy)
				return;

			// Set focus only if the focus state is not already set
			if (App.MainWebView.FocusState == FocusState.Unfocused)
			{
				// Focus calls can throw when the view is not yet in the visual tree; such failures
				// are ignored because focus is set again at the next call.
				try
				{
					// Set focus
					App.MainWebView?.Focus(FocusState.Programmatic);
				}
				catch (Exception)
				{
					// Not able to set focus
				}
			}
		}
		/// <summary>
		/// Public entry point for other components; it behaves exactly like Navigate.
		/// </summary>
		public void NavigateTo(string uri)
		{
			Navigate(uri);
		}
        /// <summary>
        /// Only the YouTube search type is handled; any other type does nothing.
        /// </summary>
        public void StartSearch(SearchType searchType, string searchText = null)
        {
            if (searchType == SearchType.Youtube)
                YouTubeStartSearch(searchText);
		}

        #region WebView Events

        /// <summary>
        /// Runs on the core object for every navigation, including link clicks inside the page, so
        /// addresses that another app should open never load in the view.
        /// </summary>
        private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
		{
			var uri = e.Uri;

			if (isExternalLink(uri))
			{
				e.Cancel = true; // Stop WebView from loading this Uri natively

				openExternalLink(uri);
			}
		}
		private bool isExternalLink(string url)
		{
			if (Uri.TryCreate(url, UriKind.Absolute, out Uri result))
			{
				// List of known custom schemes that require an external app
				var externalSchemes = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase)
				{
					"mailto", "skype", "msteams", "zoommtg", "ms-windows-store",
					"onenote", "spotify", "whatsapp", "steam", "vscode",
					"acrobat", "ms-settings", "bitcoin", "telnet", "ftp",
					"ssh", "ms-rd", "slack", "paypal", "webcal", "bingmaps",
					"ms-drive-to", "sms"
				};

				// Return true (external) if the scheme is mailto or any other known custom scheme
				if (externalSchemes.Contains(result.Scheme))
					return true;

				// Any scheme other than http, https or file is treated as external
				if (!result.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase) &&
					!result.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase) &&
					result.Scheme != "file") // This is only for safety reasons
					return true; // For other custom or unknown schemes, default to external
			}

			// Addresses that do not parse as absolute stay in the view and load normally.
			return false;
		}
		/// <summary>
		/// async void, so the cancelled navigation does not wait for the other app to start.
		/// </summary>
		async void openExternalLink(string url)
		{
			try
			{
				// Links come from web content, so Windows asks the user before handing them to another app
				await Windows.System.Launcher.LaunchUriAsync(new Uri(url), new Windows.System.LauncherOptions { TreatAsUntrusted = true });
			}
			catch (Exception ex)
			{
				// The dialog texts come from the app's translate converter resource, keyed by
				// "Error", "OpeningExternalAppError" and "Ok".
				var errorText = (XF.Application.Current.Resources["TranslateConverter"] as TranslateConverter).Convert("Error", null, null, null).ToString();
				var errorMessage = (XF.Application.Current.Resources["TranslateConverter"] as TranslateConverter).Convert("OpeningExternalAppError", null, null, null).ToString();
				var okText = (XF.Application.Current.Resources["TranslateConverter"] as TranslateConverter).Convert("Ok", null, null, null).ToString();

				Debug.WriteLine("Unable to open link: " + ex.Message);

				// Display an error dialog
				Matrix.MainPage.DisplayAlert(errorText, errorMessage, okText);
			}
		}

		/// <summary>
		/// Losing focus to another element hands focus straight back to the view through WebFocus,
		/// which does nothing while the page is busy or the view still has focus.
		/// </summary>
		private void DBrowserRenderer_LostFocus(object sender, RoutedEventArgs e)
		{
			WebFocus();
		}
		/// <summary>
		/// Also runs while focus is moving away, which is before LostFocus fires; both call
		/// WebFocus.
		/// </summary>
		private void DBrowserRenderer_LosingFocus(UIElement sender, Windows.UI.Xaml.Input.LosingFocusEventArgs args)
		{
			WebFocus();
		}

		/// <summary>
		/// Pop-ups and links that would open a new window load in this same view, so there is only
		/// ever one page to drive.
		/// </summary>
		private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
		{
			// Mark event handled and navigate to the new url in the same WebView
			e.Handled = true;
			// Goes through the core object, so CoreWebView2_NavigationStarting and the consent
			// check run for this address as they do for any other navigation.
			App.MainWebView.CoreWebView2.Navigate(e.Uri);
		}

		/// <summary>
		/// Registered in Init with the token kept in _sourceCallbackToken; the dp check keeps the
		/// handler limited to Source changes.
		/// </summary>
		private void SourceChangedCallback(DependencyObject sender, DependencyProperty dp)
		{
			if (dp == WebView2.SourceProperty)

				SetBrowserCurrentUri();
		}
        /// <summary>
        /// Skips the update when there is no view model or the address has not changed, so the view
        /// model is told only about real changes; the title is read from the document at the same
        /// moment.
        /// </summary>
        void SetBrowserCurrentUri()
        {
            if (absoluteUri != _browserVM?.CurrentUri && _browserVM != null)
            {
                _browserVM.SetCurrentUri(absoluteUri);

                _browserVM.SetCurrentLinkTitle(webPageTitle);
            }
        }

        /// <summary>
        /// Runs for each navigation of the view: a site the view model refuses is cancelled and the
        /// element shows an "AccessDenied" error; an allowed site clears any old error and may get
        /// a new user agent.
        /// </summary>
        private async void MainWebView_NavigationStarting(WebView2 sender, CoreWebView2NavigationStartingEventArgs args)
		{
			// The core is needed below to read and set the user agent.
			if (App.MainWebView.CoreWebView2 == null)
				await App.MainWebView.EnsureCoreWebView2Async();

			// Without a view model nothing is checked and the navigation goes ahead.
			if (_browserVM != null)
			{
				// Set cancel status
				args.Cancel = !_browserVM.CheckWebsiteConsent(args.Uri);

				if (args.Cancel)
				{
					_browserControl?.ManageWebErrorStatus("AccessDenied");
				}
				else
				{
					// Remove any past error
					_browserControl?.RemoveErrorView();

					// Create a custom user agent (For Android and iOS Adapters or Responsive Websites to modify the website's view mode)
					string _websiteViewMode = _browserVM.GetWebsiteViewMode(args.Uri);
					// Example: a view mode of "Mobile" picks MobileUserAgent; "Desktop", an
					// unknown value or null all pick DesktopUserAgent.
					string _userAgent = "";

					// The view model decides the mode for each address, so the same view can
					// switch between desktop and mobile user agents from one site to the next.
					switch (_websiteViewMode)
					{
						case "Desktop":
							_userAgent = _browserVM.DesktopUserAgent;
							break;
						case "Mobile":
							_userAgent = _browserVM.MobileUserAgent;
							break;
						default:
							_userAgent = _browserVM.DesktopUserAgent;
							break;
					}

					// Apply the settings
					if (!string.IsNullOrWhiteSpace(_userAgent) && _userAgent != App.MainWebView.CoreWebView2.Settings.UserAgent)
						App.MainWebView.CoreWebView2.Settings.UserAgent = _userAgent;
				}
			}
		}
		/// <summary>
		/// After every load the page gets focus and the spatial navigation script, then at most one
		/// script from the site chain below; any failure, including a null view model, is only
		/// logged.
		/// </summary>
		private async void MainWebView_NavigationCompleted(WebView2 sender, CoreWebView2NavigationCompletedEventArgs args)
		{
			// Try-Catch: Error Prevention
			try
			{
				// Gives focus back to the page, since loading a new document can take it away.
				WebFocus();

				// Inject a JavaScript into current WebView's Document
				await App.MainWebView.ExecuteScriptAsync(_browserVM.Spatial_navigationJsCode);

				// Inject the functions to add extra features on certain platforms
				var currentUri = App.MainWebView.Source.ToString();

				// This check stands alone, so its observer is added even when a later branch also
				// matches.
				if (currentUri.Contains("web.whatsapp.com"))
				{
					// The observer watches attribute changes on the root element only and posts a
					// message to the host each time its class list contains 'wf-loading';
					// MainWebView_WebMessageReceived answers that message.
					string _javascriptFunction = @"
                            var observer = new MutationObserver(function(mutations) {
                                if (mutations[0].target.classList.contains('wf-loading')) {
                                    window.chrome.webview.postMessage('message');
                                }
                            });
                            observer.observe(document.documentElement, { subtree: false, attributes: true });
                            ";

					// Inject a JavaScript into current WebView's Document
					await App.MainWebView.ExecuteScriptAsync(_javascriptFunction);
				}

				// Check if current Uri is a YouTube link
				if (currentUri == @"https://www.youtube.com/")
				{
					if (_browserVM.YoutubeJsCode != null)
						await App.MainWebView.ExecuteScriptAsync(_browserVM.YoutubeJsCode);
				}
				else if (currentUri.Contains(@"https://www.youtube.com/results?search_query"))
				{
					// Search result pages match by prefix text, so any query string after
					// search_query qualifies.
					await App.MainWebView.ExecuteScriptAsync(_browserVM.Youtube_searchJsCode);
				}
				// Check if current Uri is a Facebook link
				else if (currentUri.Contains(@"https://www.facebook.com/"))
				{
					// A Facebook address that contains "messages" anywhere gets the messages
					// script; every other Facebook address gets the home script.
					if (!currentUri.Contains("messages"))
					{
						if (_browserVM.Facebook_homeJsCode != null)
							await App.MainWebView.ExecuteScriptAsync(_browserVM.Facebook_homeJsCode);
					}
					else
					{
						if (_browserVM.Facebook_messagesJsCode != null)
							await App.MainWebView.ExecuteScriptAsync(_browserVM.Facebook_messagesJsCode);
					}
				}
				// Check if current Uri is an Instagram link
				else if (currentUri.Equals(@"https://www.instagram.com/"))
				{
					// Exact match only: an Instagram address with a path, such as a profile page,
					// gets no Instagram script.
					await App.MainWebView.ExecuteScriptAsync(_browserVM.Instagram_homeJsCode);
				}
				// Check if current Uri is a Telegram link
				else if (currentUri.Contains(@"https://web.telegram.org"))
				{
					// Matched by Contains, so any address that includes this text, at any
					// position, gets the Telegram script.
					await App.MainWebView.ExecuteScriptAsync(_browserVM.TelegramJsCode);
				}
				// Check if current Uri is a TikTok link
				else if (currentUri.Contains("https://www.tiktok.com/"))
				{
					// The last branch of the chain; an address matching none of the branches gets
					// only the spatial navigation script.
					await App.MainWebView.ExecuteScriptAsync(_browserVM.TikTokJsCode);
				}
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex);
			}
		}

		/// <summary>
		/// Answers the message posted by the observer injected on WhatsApp pages; the source must
		/// equal the WhatsApp web address exactly, trailing slash included, and the view model must
		/// hold a script.
		/// </summary>
		private void MainWebView_WebMessageReceived(WebView2 sender, CoreWebView2WebMessageReceivedEventArgs args)
		{
			if (_browserVM.WhatsappJsCode != null && args.Source == @"https://web.whatsapp.com/")
			{
				// The script's result is neither awaited nor read.
				App.MainWebView.ExecuteScriptAsync(_browserVM.WhatsappJsCode);
			}
		}

		#endregion
		void SearchFromBar(string message = "", string uri = null)
		{
			// Get Uri
			if (string.IsNullOrWhiteSpace(uri))
			{
				// Without a view model there is no search engine setting to build a query from, so
				// nothing happens.
				if (_browserVM == null)
					return;

				if (_browserControl?.UpperSearchBar?.Text?.StartsWith("https://") == true || _browserControl?.UpperSearchBar?.Text?.StartsWith("http://") == true)
				{
					uri = _browserControl?.UpperSearchBar?.Text;
				}
				else if (_browserControl?.UpperSearchBar?.Text?.StartsWith("www.") == true)
				{
					uri = "https://" + _browserControl?.UpperSearchBar?.Text;
				}
				else
				{
					// UrlEncode turns spaces into '+' and escapes reserved characters, so the text
					// is always a single query value.
					uri = Search() + System.Net.WebUtility.UrlEncode(_browserControl?.UpperSearchBar?.Text);
				}
			}

			Navigate(uri);
		}
		/// <summary>
		/// Blank input or the "DisplayFavorite" marker loads the view model's CurrentUri; if that
		/// is blank as well nothing happens. Text that is not an absolute address throws
		/// UriFormatException and is turned into a search instead.
		/// </summary>
		async void Navigate(string uri = null)
		{
			if (string.IsNullOrWhiteSpace(uri) || uri == "DisplayFavorite")
			{
				uri = _browserVM.CurrentUri;
			}
			if (string.IsNullOrWhiteSpace(uri))
				return;

			if (uri.StartsWith("www."))
				uri = "https://" + uri;

			try
			{
				// Ensure WebView is available
				if (App.MainWebView != null)
				{
					// Waited for here too, because Init may still be waiting for the core when the
					// first navigation arrives.
					await App.MainWebView.EnsureCoreWebView2Async();

					// Navigate to the uri
					App.MainWebView.Source = new Uri(uri);

					// Remove the error if success
					if (_browserControl?.ErrorView != null)
						_browserControl.RemoveErrorView();
				}
			}
			catch (UriFormatException)
			{
				// The fallback searches the search bar text, not the uri that failed; for a
				// message-driven navigation those two can differ.
				try
				{
					// Ensure WebView is available
					if (App.MainWebView != null)
					{
						// Search the website on Web Engine
						var searchString = Search() + System.Net.WebUtility.UrlEncode(_browserControl?.UpperSearchBar?.Text);

						// Navigate to the uri
						App.MainWebView.Source = new Uri(searchString);
					}
				}
				catch (UriFormatException)
				{
					// Reached only when even the search address fails to parse; an empty error key
					// is passed to the error view.
					_browserControl.ShowErrorView("");
				}
			}
		}
		/// <summary>
		/// Returns the query prefix of the user's search engine, to which callers add the encoded
		/// text; an unknown or null setting falls back to Bing.
		/// </summary>
		string Search()
		{
			switch (_browserVM.UserSettings.FavoriteSearchEngine)
			{
				case "Google":
					return "https://www.google.com/search?q=";
				case "Bing":
					return "https://www.bing.com/search?q=";
				case "Yahoo":
					return "https://search.yahoo.com/search?p=";
				default:
					return "https://www.bing.com/search?q=";
			}
		}
		/// <summary>
		/// The m argument is not read. The home page is the one saved in the user's settings.
		/// </summary>
		void HomePage(string m)
		{
			// A null view model or settings object gives a null uri, which Navigate treats like a
			// blank address.
			var uri = _browserVM?.UserSettings?.HomePage;

			Navigate(uri);
		}
		/// <summary>
		/// Does nothing without a view or without back history, so repeated messages at the first
		/// page are harmless.
		/// </summary>
		void PageBack()
		{
			if (App.MainWebView == null)
				return;

			// Check if web view can change back to the last page
			if (App.MainWebView.CanGoBack == false)
				return;

			// Change visiting page to the last one
			App.MainWebView.GoBack();
		}
		/// <summary>
		/// Same guards as PageBack, using the forward history.
		/// </summary>
		void PageForward()
		{
			if (App.MainWebView == null)
				return;

			// Check if web view can change forward to the next page
			if (App.MainWebView.CanGoForward == false)
				return;

			// Change visiting page to the next one
			App.MainWebView.GoForward();
		}
		/// <summary>
		/// The null check makes a refresh before the view exists do nothing.
		/// </summary>
		void RefreshPage()
		{
			App.MainWebView?.Reload();
		}

		/// <summary>
		/// Focus goes to the page first so that the scroll scripts and injected keys act on it.
		/// Values without a case are ignored.
		/// </summary>
		void ExecuteBrowserPlugin(string pluginActionValue)
		{
			// Focus the WebView
			WebFocus();

			switch (pluginActionValue)
			{
				case "CursorDown":
					// One cursor step scrolls 40 CSS pixels at once; CursorUp passes -40 for the
					// same distance upward.
					SimulateScrollBy(40);
					break;
				case "CursorUp":
					SimulateScrollBy(40 * -1);
					break;
				case "PageDown":
					SimulatePageDown();
					break;
				case "PageUp":
					SimulatePageUp();
					break;
				case "PageEnd":
					SimulateScrollToEnd();
					break;
				case "PageStart":
					SimulateScrollToStart();
					break;
				case "Tab":
					SimulateTabKey();
					break;
				case "BackTab":
					SimulateShiftTabKey();
					break;
				default:
					// Not recognized
					break;
			}
		}
		/// <summary>
		/// Scrolls smoothly by one viewport height; near the bottom the browser stops at the end of
		/// the page.
		/// </summary>
		async void SimulatePageDown()
		{
			var _javascriptFunction = @"
                (function() {
                    window.scrollBy({ top: window.innerHeight, behavior: 'smooth' });
                })();";

			try
			{
				await App.MainWebView.CoreWebView2.ExecuteScriptAsync(_javascriptFunction);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error: " + ex.Message);
			}
		}
		async void SimulatePageUp()
		{
			var _javascriptFunction = @"
                (function() {
                    window.scrollBy({ top: -window.innerHeight, behavior: 'smooth' });
                })();";

			try
			{
				await App.MainWebView.CoreWebView2.ExecuteScriptAsync(_javascriptFunction);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error: " + ex.Message);
			}
		}
		/// <summary>
		/// The offset is put into the script as a number, so only whole-pixel vertical scrolling is
		/// possible; positive values scroll down.
		/// </summary>
		async void SimulateScrollBy(int offset)
		{
			var _javascriptFunction = $"(function() {{ window.scrollBy(0, {offset}); }})();";

			try
			{
				await App.MainWebView.CoreWebView2.ExecuteScriptAsync(_javascriptFunction);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error: " + ex.Message);
			}
		}
		/// <summary>
		/// Smoothly scrolls to the full height of the body, which reaches the bottom only on pages
		/// that scroll the window rather than an inner element.
		/// </summary>
		async void SimulateScrollToEnd()
		{
			var _javascriptFunction = @"
                            (function() {
                                window.scrollTo({ top: document.body.scrollHeight, behavior: 'smooth' });
                            })();";

			try
			{
				await App.MainWebView.CoreWebView2.ExecuteScriptAsync(_javascriptFunction);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error: " + ex.Message);
			}
		}
		async void SimulateScrollToStart()
		{
			var _javascriptFunction = @"
                            (function() {
                                window.scrollTo({ top: 0, behavior: 'smooth' });
                            })();";

			try
			{
				await App.MainWebView.CoreWebView2.ExecuteScriptAsync(_javascriptFunction);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error: " + ex.Message);
			}
		}
		/// <summary>
		/// Focus is set before the keys are injected so they reach the page, and again after the
		/// await because the injection can move focus away.
		/// </summary>
		async void SimulateTabKey()
		{
			WebFocus();

			await Matrix.Shared.Utility.ConsoleLinker.Instance.InjectShortcutUsingSendKeys(new[] { "{TAB}" });

			WebFocus();
		}
		async void SimulateShiftTabKey()
		{
			WebFocus();

			// The two key names are passed together to form the Shift+Tab shortcut, which moves
			// focus back one element.
			await Matrix.Shared.Utility.ConsoleLinker.Instance.InjectShortcutUsingSendKeys(new[] { "{SHIFT}", "{TAB}" });

			WebFocus();
		}

		#region Individual Platform Commands

		/// <summary>
		/// Maps a message name to a saved Facebook address; names with no case leave the string
		/// empty, and Navigate then loads the view model's CurrentUri instead.
		/// </summary>
		void FacebookNavigations(string message)
		{
			var navigationString = string.Empty;

			switch (message)
			{
				case "Fb_Home":
					navigationString = FacebookHtmlClass.FacebookHome;
					break;
				case "Fb_Notifications":
					navigationString = FacebookHtmlClass.NotificationsUri;
					break;
				case "Fb_Settings":
					navigationString = FacebookHtmlClass.SettingsUri;
					break;
				case "Fb_Timeline":
					navigationString = FacebookHtmlClass.MyProfile;
					break;
				case "Fb_Friends":
					navigationString = FacebookHtmlClass.FriendsUri;
					break;
				case "Fb_Marketplace":
					navigationString = FacebookHtmlClass.MarketplaceUri;
					break;
				case "Fb_Groups":
					navigationString = FacebookHtmlClass.GroupsUri;
					break;
				case "Fb_Games":
					navigationString = FacebookHtmlClass.GamesUri;
					break;
				case "Fb_Events":
					navigationString = FacebookHtmlClass.EventsUri;
					break;
				case "Fb_Memories":
					navigationString = FacebookHtmlClass.MemoriesUri;
					break;
				case "Fb_SavedElements":
					navigationString = FacebookHtmlClass.SavedElementsUri;
					break;
				case "Fb_Messenger":
					navigationString = FacebookHtmlClass.MessengerUri;
					break;
			}

			Navigate(navigationString);
		}
		/// <summary>
		/// Same mapping as FacebookNavigations for YouTube messages; an unknown name leads to the
		/// same CurrentUri fallback in Navigate.
		/// </summary>
		void YouTubeNavigations(string message)
		{
			var navigationString = string.Empty;

			switch (message)
			{
				case "YT_Home":
					navigationString = YouTubeHtmlClass.HomeUri;
					break;
				case "YT_Shorts":
					navigationString = YouTubeHtmlClass.ShortsUri;
					break;
				case "YT_WatchLater":
					navigationString = YouTubeHtmlClass.WatchLaterUri;
					break;
				case "YT_LikedVideos":
					navigationString = YouTubeHtmlClass.LikedVideosUri;
					break;
				case "YT_Trending":
					navigationString = YouTubeHtmlClass.TrendingUri;
					break;
				case "YT_Subscriptions":
					navigationString = YouTubeHtmlClass.SubscriptionsUri;
					break;
				case "YT_Library":
					navigationString = YouTubeHtmlClass.LibraryUri;
					break;
				case "YT_History":
					navigationString = YouTubeHtmlClass.HistoryUri;
					break;
				case "YT_Settings":
					navigationString = YouTubeHtmlClass.SettingsUri;
					break;
				case "YT_Login":
					navigationString = YouTubeHtmlClass.LoginUri;
					break;
			}

			Navigate(navigationString);
		}
		void YouTubeStartSearch(string text)
		{
			try
			{
				// A null text yields the bare search address. The text comes URL-encoded from
				// its caller.
				var searchUri = YouTubeHtmlClass.SearchUri + text;

				Navigate(searchUri);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(ex);
			}
		}

		#endregion

		#region IControlRendererView

		/// <summary>
		/// Wraps the shared native view as a Xamarin.Forms view; returns null when no view exists.
		/// </summary>
		public XF.View ToView()
		{
			XF.View _view = null;

			if (App.MainWebView != null)
			{
				_view = App.MainWebView.ToView();
			}

			return _view;
		}
		/// <summary>
		/// Called when the player closes; all clean-up is done by CustomDispose.
		/// </summary>
		public void DisposeOnPlayerClosed()
		{
			CustomDispose();
		}
		/// <summary>
		/// Order matters: messages and events are dropped while the view still exists, since
		/// UnhookEvents returns early once App.MainWebView is null. Each renderer unregisters its
		/// own Source callback, but only the owner closes the view.
		/// </summary>
		public void CustomDispose()
		{
			UnsubscribeFromMessaging();
			UnhookEvents();

			Injector = null;

			// Release WebView and unregister source callback
			if (App.MainWebView != null)
			{
				// Removes only the callback this renderer registered, found by the token saved in
				// Init; a callback registered by another renderer stays.
				App.MainWebView.UnregisterPropertyChangedCallback(WebView2.SourceProperty, _sourceCallbackToken);

				// A renderer of a closed player leaves the view to the renderer that has taken it since (the next player's).
				if (_webViewOwner != this)
					return;

				// Stop any web navigation or resource loading
				if (App.MainWebView.CoreWebView2 != null)
				{
					// Stopping first ends loading before the control is closed.
					App.MainWebView.CoreWebView2.Stop();
				}

				// Release the WebView2 control
				App.MainWebView.Close();
				// Cleared so the next Init creates a new WebView2.
				App.MainWebView = null;
				// Clearing the owner means no renderer holds the view any more until the next Init
				// sets it again.
				_webViewOwner = null;
			}
		}

		#endregion

		#endregion
    }
}
