/*
 * Binds the base plugin configuration view model to BrowserConfiguration, passing the navigation
 * and configuration services straight to the base constructor.
 */
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;

namespace Matrix.Shared.Plugins.Browser
{
    public class BrowserViewModel : VMPluginConfiguration<BrowserConfiguration>
    {
        public BrowserViewModel(INavigationService navigationService, IConfigurationService configurationService) : base(navigationService, configurationService)
        {
        }
    }
}
