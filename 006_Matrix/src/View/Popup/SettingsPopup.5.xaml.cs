using Matrix.App.Xamarin.Data;
using Matrix.View.Main;
using Matrix.App.Xamarin.Interface;
using Matrix.App.Xamarin.Models;
using Matrix.App.Xamarin.Shared;
using Matrix.Shared.Interfaces;
using Matrix.Xamarin.Models.WebService;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPopup : PopupPage, IView {

    }
}
