/*
 * Configuration type for the monitor plugin that adds nothing to ConfigBase.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;

namespace Matrix.Shared.Plugins.Monitor
{
    public class DMonitorConfiguration :ConfigBase
    {
        public DMonitorConfiguration():base()
        {
           
        }
    }
}
