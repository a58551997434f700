// Stand-in for Xamarin.Essentials (UWP): the app data folder is the package's LocalState folder.
namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Windows.Storage.ApplicationData.Current.LocalFolder.Path;
    }
}
