using Matrix.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPopup : Rg.Plugins.Popup.Pages.PopupPage, Matrix.Shared.Interfaces.IView
    {
    }
}
