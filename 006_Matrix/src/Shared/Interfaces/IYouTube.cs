/*
 * Declares a delegate for learn-operation events that carry UsbUirtLearnOperationEventArgs. It
 * also declares a remote-control surface for a video page: focus, messaging subscription, text
 * actions, search, scrolling, playback, ten-second skips, volume, playlist steps, section
 * navigation and a refresh of HTML class values.
 */
namespace Matrix.Shared.Interfaces
{
    public delegate void LearnOperationHandler(object sender, Matrix.Shared.Utility.UsbUirtLearnOperationEventArgs e);
    public interface IYouTube
    {
        void Focus();
        void SubscribeToMessaging();
        void UnSubscribeFromMessaging();
        void ActionOnText(string v, string txt);
        void StartSearch();
        void ScrollDown();
        void ScrollUp();
        void PlayPause();
        void Stop();
        void Back10Seconds();
        void Forward10Seconds();
        void VolumeUp();
        void VolumeDown();
        void BackToStart();
        void GoToSearch();
        void Fullscreen();
        void NextVideoPlaylist();
        void PreviousVideoPlaylist();
        void Home();
        void Trending();
        void Subscriptions();
        void Library();
        void GoBack();
        void UpdateHtmlClassValues();
    }
}
