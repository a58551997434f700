/*
 * Configuration for the brightness control, with no members beyond its blockable base.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility.IControls;

namespace Matrix.View.Controls.IControls.DeviceSettings.SystemBrightnessViewer
{
    public class SystemBrightnessViewerConf : BlockableIControlConfiguration { 
    
    }
}
