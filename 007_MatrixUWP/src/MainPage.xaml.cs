using Windows.Storage;

namespace Matrix.UWP
{
    /// <summary>
    /// The page App.defaulAppLoad navigates to: it loads the Xamarin.Forms app, whose data folder is the package's local folder.
    /// </summary>
    public sealed partial class MainPage : Xamarin.Forms.Platform.UWP.WindowsPage
    {
        public MainPage()
        {
            LoadApplication(new Matrix.App(ApplicationData.Current.LocalFolder.Path));
        }
    }
}
