/*
 * Configuration view model of the phone plugin, typing VMPluginConfiguration on
 * PhoneConfiguration; its constructor only hands the navigation and configuration services to the
 * base.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;

namespace Matrix.Shared.Plugins.Phone
{
    public class PhoneViewModel : VMPluginConfiguration<PhoneConfiguration>
    {
        public PhoneViewModel(INavigationService navigationService, IConfigurationService configurationService) : base(navigationService, configurationService)
        {
        }

        
    }
}
