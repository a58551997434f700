/*
 * Static address tables for two web services, Facebook and YouTube, which serve as navigation
 * targets. The values are public static fields that are not readonly, so any code can reassign
 * them for the whole process. Instances of these classes carry no data of their own.
 */
namespace Matrix.Shared.Utility
{
    public class FacebookHtmlClass
    {
        public FacebookHtmlClass()
        { }

        public static string FacebookHome = "https://www.facebook.com/";
        public static string NotificationsUri = "https://www.facebook.com/notifications";
        public static string FriendsRequestsUri = "https://www.facebook.com/friends/requests/";
        public static string SettingsUri = "https://www.facebook.com/settings/?tab=account";
        public static string MarketplaceUri = "https://www.facebook.com/marketplace/?ref=app_tab";
        public static string GroupsUri = "https://www.facebook.com/groups/feed/";
        public static string GamesUri = "https://www.facebook.com/games/instantgames/?store_visit_source=gaming_tab";
        public static string EventsUri = "https://www.facebook.com/events";
        public static string MemoriesUri = "https://www.facebook.com/memories/";
        public static string SavedElementsUri = "https://www.facebook.com/saved/";
        public static string MessengerUri = "https://www.facebook.com/messages/";
        public static string FriendsUri = "https://www.facebook.com/friends/list";
        public static string MyProfile = "https://www.facebook.com/me/";
        /// <summary>
        /// These last two values are short tokens rather than addresses, unlike the rest of the
        /// table.
        /// </summary>
        public static string SendNewStatus = "_45wg";
        public static string TextBoxNewStatus = "_1mj";
    }

    public class YouTubeHtmlClass
    {
        public YouTubeHtmlClass()
        { }

        public static string HomeUri = "https://www.youtube.com/";
        public static string ShortsUri = "https://www.youtube.com/shorts";
        public static string WatchLaterUri = "https://www.youtube.com/playlist?list=WL";
        public static string LikedVideosUri = "https://www.youtube.com/playlist?list=LL";
        public static string TrendingUri = "https://www.youtube.com/feed/trending";
        public static string SubscriptionsUri = "https://www.youtube.com/feed/subscriptions";
        public static string LibraryUri = "https://www.youtube.com/feed/library";
        public static string HistoryUri = "https://www.youtube.com/feed/history";
        public static string SettingsUri = "https://www.youtube.com/account";
        /// <summary>
        /// The login address carries a doubly percent-encoded return address as a query parameter.
        /// Decoding or re-encoding it would change the target.
        /// </summary>
        public static string LoginUri = "https://accounts.google.com/ServiceLogin/signinchooser?service=youtube&uilel=3&passive=true&continue=https%3A%2F%2Fwww.youtube.com%2Fsignin%3Faction_handle_signin%3Dtrue%26app%3Ddesktop%26hl%3Dit%26next%3Dhttps%253A%252F%252Fwww.youtube.com%252F&hl=it&ec=65620&flowName=GlifWebSignIn&flowEntry=ServiceLogin";
        /// <summary>
        /// The address ends at the query parameter name, so callers append the search text,
        /// percent-encoded.
        /// </summary>
        public static string SearchUri = "https://www.youtube.com/results?search_query=";
    }
}
