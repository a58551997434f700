/*
 * Configuration view model for DMonitorConfiguration that only passes the navigation and
 * configuration services to the generic base.
 */
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;

namespace Matrix.Shared.Plugins.Monitor
{
    public class DMonitorViewModel : VMPluginConfiguration<DMonitorConfiguration>
    {
        public DMonitorViewModel(
            INavigationService navigationService,
            IConfigurationService configurationService) : base(navigationService, configurationService)
        {
        }       
    }
}
