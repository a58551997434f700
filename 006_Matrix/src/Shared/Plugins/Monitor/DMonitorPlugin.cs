/*
 * Monitor plugin whose attribute pairs it with DMonitorConfiguration by full type name, adding no
 * behaviour.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;

namespace Matrix.Shared.Plugins.Monitor
{
    [IstanceType(PluginIstanceType.Multiple, "Matrix.Shared.Plugins.Monitor.DMonitorConfiguration")]
    public class DMonitorPlugin : PluginBase
    {
        public DMonitorPlugin()
        {
        }
    }
}
