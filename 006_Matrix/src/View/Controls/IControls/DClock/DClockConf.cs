/*
 * Configuration type for the clock, adding nothing to the blockable base configuration.
 */
namespace Matrix.View.Controls.IControls.DClock
{
    public class DClockConf : Matrix.Shared.Utility.IControls.BlockableIControlConfiguration
    {
        public DClockConf()
        {
        }
    }
}
