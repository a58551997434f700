using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.View.Android;
using PCLStorage;
using Matrix.ViewModel;
using Matrix.ViewModel.Community;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Matrix.Models;
using Matrix.Services;
using Matrix.Services.Interfaces;
using Matrix.Shared.Interfaces;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPopup : PopupPage, IView
    {
    }
}
