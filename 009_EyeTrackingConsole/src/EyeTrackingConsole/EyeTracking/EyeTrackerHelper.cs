using System.Drawing;
using System.Windows.Forms;
using Windows.ApplicationModel.AppService;

namespace EyeTrackingConsole.EyeTracking
{
    /// <summary>
    /// What the console's parts read of the screen and the link to the app: the app's dpi (sent
    /// with StartTracking), the screen's resolution in pixels and the App Service connection.
    /// </summary>
    internal class EyeTrackerHelper
    {
        public int Dpi { get; set; } = 96;
        public Size RealResolution => Screen.PrimaryScreen.Bounds.Size;
        public AppServiceConnection Connection => Program.connection;
    }
}
