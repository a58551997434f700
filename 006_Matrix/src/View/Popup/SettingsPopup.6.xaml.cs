using Matrix.Shared.Interfaces;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IDeviceHelper = Matrix.Helpers.IDeviceHelper;
using SettingsPopupViewModel = Matrix.Shared.ViewModels.Popup.SettingsPopupViewModel;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPopup : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
    }
}
