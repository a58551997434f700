/*
 * Configuration view model typed on DEmailConfiguration; the constructor and Init only forward to
 * VMPluginConfiguration, passing on the navigation and configuration services.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;

namespace Matrix.Shared.Plugins.Email
{
    public class DEmailViewModel : VMPluginConfiguration<DEmailConfiguration>
    {
        public DEmailViewModel(INavigationService navigationService, IConfigurationService configurationService) : base(navigationService, configurationService)
        {

        }
        public override void Init()
        {
            base.Init();
        }
    }
}
