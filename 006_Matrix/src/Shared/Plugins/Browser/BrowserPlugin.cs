/*
 * Turns a browser configuration's action name into an effect: two actions have dedicated handlers,
 * names found in a built-in shortcut table become injected key tokens with focus requests around
 * them, and any other name is rebroadcast as a message. Init builds the table once and must run
 * before RunConfig, which reads it. Execute checks its parameter and runs the current
 * configuration. RunConfig does the dispatch and can also be called directly with any object,
 * ignoring whatever is not a BrowserConfiguration with work item data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Xamarin.Forms;

namespace Matrix.Shared.Plugins.Browser
{
    [IstanceType(PluginIstanceType.Multiple, typeof(BrowserConfiguration))]
    public class BrowserPlugin : PluginBase
    {
        /// <summary>
        /// Maps an action name to the ordered tokens injected for it; it is null until Init runs,
        /// and lookups match action names exactly, including case.
        /// </summary>
        private Dictionary<string, string[]> standardBrowserShortcuts { get; set; }

        public override void Init()
        {
            base.Init();

            // The null-coalescing assignment keeps an existing table, so a second Init does not
            // rebuild it; if Init never ran, the Any call in RunConfig would throw on the null
            // table.
            standardBrowserShortcuts = standardBrowserShortcuts ?? GetStandardBrowserShortcuts();
        }

        public override async Task Execute(object parameter)
        {
            // Any exception from the check or the run is caught and discarded, so a failed action
            // reaches the caller as a normally completed task.
            try
            {
                // Runs only when CanRunConfig accepts the parameter for the BrowserConfiguration
                // type name and a current configuration exists; otherwise the call completes with
                // no effect.
                if (CanRunConfig(parameter, typeof(BrowserConfiguration).Name) && CurrentConfiguration != null)
                {
                    await RunConfig(CurrentConfiguration);
                }
            }
            catch (Exception)
            {
            }
        }

        public override async Task RunConfig(object conf)
        {
            // Returns silently for any object that is not a BrowserConfiguration, including null,
            // and for a configuration without work item data.
            if (!(conf is BrowserConfiguration browserConf))
                return;

            if (browserConf.PluginWorkItemData == null)
                return;

            // The action string picks one of three paths, checked in this order: the dedicated
            // cases, the shortcut table, then the generic broadcast.
            var action = browserConf.PluginWorkItemData.ActionValue;

            switch (action)
            {
                case "BP_NavigateTo":
                    // Broadcasts the configured navigation address under a message name equal to
                    // the action, for whichever subscriber listens for it.
                    MessagingCenter.Send(this, "BP_NavigateTo", browserConf.NavigationUri);
                    return;

                case "WhatsAppAddSelectedAttachment":
                    // Handled entirely by the console linker; since the switch returns before the
                    // table lookup, this action never gets the focus messages.
                    await ConsoleLinker.Instance.WhatsAppAddSelectedAttachment();
                    return;
            }

            // Any compares each key with ==, an ordinal, case-sensitive match, so 'YoutubeBack10'
            // is found while 'YouTubeBack10' falls through to the broadcast at the end.
            if (standardBrowserShortcuts.Any(row => row.Key == action))
            {
                // Focus is requested both before and after injection, and both messages go out
                // even when CanDoInjection is false and no keys are sent.
                MessagingCenter.Send<PluginBase>(this, "SetFocus");

                var sendkeys = standardBrowserShortcuts[action];

                // For example, 'YouTubeNextVideo' hands over the two tokens {SHIFT} and n, in that
                // order.
                if (CanDoInjection)
                    await ConsoleLinker.Instance.InjectShortcutUsingSendKeys(sendkeys);

                MessagingCenter.Send<PluginBase>(this, "SetFocus");

                return;
            }

            // Fallback for names this plugin does not handle itself: the action is sent as both
            // the message name and its argument, so only subscribers registered under that exact
            // name receive it.
            MessagingCenter.Send(this, action, action);
        }

        private Dictionary<string, string[]> GetStandardBrowserShortcuts()
        {
            // Each entry maps an action name to the ordered tokens handed to the injection call.
            // Add throws on a repeated key, so every action name must be unique, while the same
            // tokens may serve several actions, as l does for Facebook, YouTube and Twitter.
            var shortcuts = new Dictionary<string, string[]>();

            #region Facebook
            #region Notifications
            shortcuts.Add("FacebookShowMore", new string[] { "{ENTER}" });
            shortcuts.Add("FacebookSendAccept", new string[] { "{ENTER}" });
            #endregion
            #region Post
            shortcuts.Add("FacebookSendComment", new string[] { "{ENTER}" });
            shortcuts.Add("FacebookOpenLike", new string[] { "l" });
            #endregion
            #region Search
            shortcuts.Add("FacebookGoOnSearch", new string[] { "{DIVIDE}" });
            shortcuts.Add("FacebookStartSearch", new string[] { "{ENTER}" });
            shortcuts.Add("SearchFromMessengerContacts", new string[] { "q" });
            #endregion
            #region Messenger
            shortcuts.Add("FacebookOpenAttached", new string[] { "o" });
            shortcuts.Add("FacebookMessengerForwardMessage", new string[] { "{CTRL}", "{F1}" });
            shortcuts.Add("FacebookMessengerSendForwardedMessage", new string[] { "{CTRL}", "{F2}" });
            #endregion
            #endregion

            #region Youtube
            shortcuts.Add("YouTubePlayPause", new string[] { "k" });
            shortcuts.Add("YoutubeBack10", new string[] { "j" });
            shortcuts.Add("YouTubeForward10", new string[] { "l" });
            shortcuts.Add("YouTubeVolumeUp", new string[] { "{UP}" });
            shortcuts.Add("YouTubeVolumeDown", new string[] { "{DOWN}" });
            shortcuts.Add("YouTubeMute", new string[] { "m" });
            shortcuts.Add("YouTubeFullScreen", new string[] { "f" });
            shortcuts.Add("YouTubeShowSubtitles", new string[] { "c" });
            shortcuts.Add("YouTubeRestartVideo", new string[] { "0" });
            shortcuts.Add("YouTubeNextVideo", new string[] { "{SHIFT}", "n" });
            shortcuts.Add("YouTubePreviousVideo", new string[] { "{SHIFT}", "p" });
            shortcuts.Add("YouTubeOpenMiniPlayer", new string[] { "i" });
            #endregion

            #region Youtube (Standard)
            // The YT_ names are separate keys from the YouTube and Youtube entries above; an
            // action must use the exact prefix and casing listed here to match.
            shortcuts.Add("YT_ScrollDown", new string[] { "{CTRL}", "{DOWN}" });
            shortcuts.Add("YT_ScrollUp", new string[] { "{CTRL}", "{UP}" });
            shortcuts.Add("YT_ScrollLeft", new string[] { "{CTRL}", "{LEFT}" });
            shortcuts.Add("YT_ScrollRight", new string[] { "{CTRL}", "{RIGHT}" });

            shortcuts.Add("YT_SelectVideo", new string[] { "{CTRL}", "b" });
            shortcuts.Add("YT_ExitFullScreenVideo", new string[] { "{ESC}" });

            shortcuts.Add("YT_SkipAds", new string[] { "{CTRL}", "m" });
            #endregion

            #region Twitter
            shortcuts.Add("TwitterNewTweet", new string[] { "n" });
            shortcuts.Add("TwitterPublicTweet", new string[] { "{CTRL}", "{ENTER}" });

            shortcuts.Add("TwitterLike", new string[] { "l" });
            shortcuts.Add("TwitterComment", new string[] { "r" });
            shortcuts.Add("TwitterShare", new string[] { "t" });
            shortcuts.Add("TwitterShowMore", new string[] { "{ENTER}" });
            shortcuts.Add("TwitterShowPhoto", new string[] { "o" });
            shortcuts.Add("TwitterNextFeed", new string[] { "j" });
            shortcuts.Add("TwitterPreviousFeed", new string[] { "k" });
            shortcuts.Add("TwitterAddToFavorites", new string[] { "f" });
            shortcuts.Add("TwitterBlockUser", new string[] { "b" });
            shortcuts.Add("TwitterUnlockUser", new string[] { "u" });

            // These page entries all share g as the first token, followed by a second letter that
            // differs for each page.
            shortcuts.Add("TwitterActivitiesPage", new string[] { "g", "a" });
            shortcuts.Add("TwitterInteractionsPage", new string[] { "g", "c" });
            shortcuts.Add("TwitterDiscoverPage", new string[] { "g", "d" });
            shortcuts.Add("TwitterFavoritesPage", new string[] { "g", "f" });
            shortcuts.Add("TwitterHomePage", new string[] { "g", "h" });
            shortcuts.Add("TwitterListsPage", new string[] { "g", "l" });
            shortcuts.Add("TwitterDirectMessagesPage", new string[] { "g", "m" });
            shortcuts.Add("TwitterProfilePage", new string[] { "g", "p" });
            shortcuts.Add("TwitterNotificationPage", new string[] { "g", "n" });
            shortcuts.Add("TwitterMentionsPage", new string[] { "g", "r" });
            shortcuts.Add("TwitterSettingsPage", new string[] { "g", "s" });

            shortcuts.Add("TwitterGoOnSearch", new string[] { "{DIVIDE}" });
            #endregion

            #region WhatsApp
            shortcuts.Add("WhatsAppSelectGif", new string[] { "{CTRL}", "{SHIFT}", "t" });
            shortcuts.Add("WhatsAppOpenPicture", new string[] { "{CTRL}", "{SHIFT}", "o" });
            shortcuts.Add("WhatsAppMoveToLeftPicture", new string[] { "{CTRL}", "{SHIFT}", "u" });
            shortcuts.Add("WhatsAppMoveToRightPicture", new string[] { "{CTRL}", "{SHIFT}", "i" });
            shortcuts.Add("WhatsAppWriteInChat", new string[] { "{CTRL}", "8" });
            shortcuts.Add("WhatsAppWriteInChatAndExpandChatbox", new string[] { "{CTRL}", "{F1}" });
            shortcuts.Add("WhatsAppStickers", new string[] { "{CTRL}", "." });
            shortcuts.Add("WhatsAppOpenGifs", new string[] { "{CTRL}", "{ALT}", "g" });
            shortcuts.Add("WhatsAppMoveToRightGif", new string[] { "{CTRL}", "{F2}" });
            shortcuts.Add("WhatsAppMoveToLeftGif", new string[] { "{CTRL}", "{F3}" });
            shortcuts.Add("WhatsAppMoveToDownGif", new string[] { "{CTRL}", "{SHIFT}", "e" });
            shortcuts.Add("WhatsAppMoveToUpGif", new string[] { "{CTRL}", "{SHIFT}", "q" });
            shortcuts.Add("WhatsAppOpenAttachDialog", new string[] { "{CTRL}", "y" });
            shortcuts.Add("WhatsAppPreviousMessage", new string[] { "{CTRL}", "{SHIFT}", "z" });
            shortcuts.Add("WhatsAppNextMessage", new string[] { "{CTRL}", "{SHIFT}", "h" });
            shortcuts.Add("WhatsAppDeleteMessage", new string[] { "{CTRL}", "{SHIFT}", "d" });
            shortcuts.Add("WhatsAppForwardMessage", new string[] { "{CTRL}", "{SHIFT}", "f" });
            shortcuts.Add("WhatsAppReplyMessage", new string[] { "{CTRL}", "{ALT}", "r" });
            shortcuts.Add("WhatsAppPlayAudioMessage", new string[] { "{CTRL}", "{ALT}", "v" });
            shortcuts.Add("WhatsAppSendForwardMessage", new string[] { "{CTRL}", "{SHIFT}", "j" });
            // The last tokens here are accented letters, so the source encoding must keep them
            // intact for the tokens to be sent as written.
            shortcuts.Add("WhatsAppWhiteTheme", new string[] { "{CTRL}", "{SHIFT}", "à" });
            shortcuts.Add("WhatsAppDarkTheme", new string[] { "{CTRL}", "{SHIFT}", "ù" });
            shortcuts.Add("WhatsAppSendMessage", new string[] { "{CTRL}", "{ALT}", "m" });
            shortcuts.Add("WhatsAppPreviousChat", new string[] { "{CTRL}", "9" });
            shortcuts.Add("WhatsAppNextChat", new string[] { "{CTRL}", "0" });
            shortcuts.Add("WhatsAppClose", new string[] { "{ESC}" });
            shortcuts.Add("WhatsAppMarkAsToRead", new string[] { "{CTRL}", "{ALT}", "{SHIFT}", "u" });
            shortcuts.Add("WhatsAppArchiveChat", new string[] { "{CTRL}", "{ALT}", "{SHIFT}", "e" });
            shortcuts.Add("WhatsAppPinChat", new string[] { "{CTRL}", "{ALT}", "{SHIFT}", "p" });
            shortcuts.Add("WhatsAppFindInChat", new string[] { "{CTRL}", "{ALT}", "{SHIFT}", "f" });
            shortcuts.Add("WhatsAppProfile", new string[] { "{CTRL}", "{ALT}", "p" });
            shortcuts.Add("WhatsAppSpeedUpAudioSpeed", new string[] { "{SHIFT}", "." });
            shortcuts.Add("WhatsAppEmojiGallery", new string[] { "{CTRL}", "{ALT}", "e" });
            shortcuts.Add("WhatsAppStickerGallery", new string[] { "{CTRL}", "{ALT}", "s" });
            shortcuts.Add("WhatsAppMute", new string[] { "{CTRL}", "{ALT}", "{SHIFT}", "m" });
            shortcuts.Add("WhatsAppDeleteChat", new string[] { "{CTRL}", "{ALT}", "{BACKSPACE}" });
            shortcuts.Add("WhatsAppFindInChatList", new string[] { "{CTRL}", "{ALT}", "{DIVIDE}" });
            shortcuts.Add("WhatsAppNewChat", new string[] { "{CTRL}", "{ALT}", "n" });
            shortcuts.Add("WhatsAppNewGroup", new string[] { "{CTRL}", "{ALT}", "{SHIFT}", "n" });
            shortcuts.Add("WhatsAppSettings", new string[] { "{CTRL}", "{ALT}", "," });
            shortcuts.Add("WhatsAppFindInAll", new string[] { "{ALT}", "k" });
            #endregion

            #region Telegram
            // Every Telegram entry pairs {ALT} with exactly one further token.
            shortcuts.Add("Telegram_PreviousMessage", new string[] { "{ALT}", "w" });
            shortcuts.Add("Telegram_NextMessage", new string[] { "{ALT}", "s" });

            shortcuts.Add("Telegram_PreviousChat", new string[] { "{ALT}", "1" });
            shortcuts.Add("Telegram_NextChat", new string[] { "{ALT}", "2" });
            shortcuts.Add("Telegram_DeleteMessage", new string[] { "{ALT}", "d" });

            shortcuts.Add("Telegram_ReplyMessage", new string[] { "{ALT}", "r" });
            shortcuts.Add("Telegram_ShowReactions", new string[] { "{ALT}", "e" });
            shortcuts.Add("Telegram_FocusLeftReaction", new string[] { "{ALT}", "3" });
            shortcuts.Add("Telegram_FocusRightReaction", new string[] { "{ALT}", "4" });
            shortcuts.Add("Telegram_SelectReaction", new string[] { "{ALT}", "i" });
            shortcuts.Add("Telegram_ForwardMessage", new string[] { "{ALT}", "f" });
            shortcuts.Add("Telegram_FocusPreviousForwardingContact", new string[] { "{ALT}", "t" });
            shortcuts.Add("Telegram_FocusNextForwardingContact", new string[] { "{ALT}", "g" });
            shortcuts.Add("Telegram_SendForwardingMessage", new string[] { "{ALT}", "o" });
            #endregion

            // Each call builds a new dictionary; Init stores the result and reuses it afterwards.
            return shortcuts;
        }
    }
}
