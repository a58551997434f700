/*
 * Configuration for the system volume control. It derives from the blockable control configuration
 * and declares no members of its own. Its constructor adds nothing beyond base construction.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.IControls;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.DeviceSettings.SystemVolumeViewer
{
    public class SystemVolumeViewerConf : BlockableIControlConfiguration {
        
        public SystemVolumeViewerConf()
        {
           
        }

    }
}
