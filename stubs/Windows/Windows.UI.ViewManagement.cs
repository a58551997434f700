// Stand-in for the UWP host API (Windows.UI.ViewManagement): the head's view and its full-screen state.
namespace Windows.UI.ViewManagement
{
    public partial class ApplicationView
    {
        static readonly ApplicationView Current = new ApplicationView();

        public static ApplicationView GetForCurrentView() => Current;

        public bool IsFullScreenMode { get; private set; }

        public void ExitFullScreenMode() => IsFullScreenMode = false;
    }
}
