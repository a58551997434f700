/*
 * Configuration for the date control, adding nothing to its inherited base.
 */
using Newtonsoft.Json;
using Matrix.Shared.Utility.IControls;

namespace Matrix.View.Controls.IControls.DDate
{
    public class DDateConf : BlockableIControlConfiguration
    {
        public DDateConf()
        {   }
    }
}
