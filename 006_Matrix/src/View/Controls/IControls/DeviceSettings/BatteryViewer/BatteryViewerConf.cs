using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility.IControls;

namespace Matrix.View.Controls.IControls.DeviceSettings.BatteryViewer
{
    /// <summary>
    /// Battery widget settings; colours, size and font come from the base configuration through
    /// CurrentValue.
    /// </summary>
    public class BatteryViewerConf : BlockableIControlConfiguration
    { 
    }
}
