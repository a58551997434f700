/*
 * Configuration view model of the test plugin, typed on MyModel; it adds no members and passes
 * both services straight to VMPluginConfiguration.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;

namespace Matrix.Shared.Plugins.PluginTest
{
    public class PluginTestConfViewModel : VMPluginConfiguration<MyModel>
    {
        public PluginTestConfViewModel(INavigationService navigationService, IConfigurationService configurationService) : base(navigationService, configurationService)
        {
        }
    }
}
