using Matrix.Helpers;
using Matrix.Shared;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Managers;
using Matrix.Shared.ViewModels;
using Rg.Plugins.Popup.Pages;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPopup : PopupPage, IView
    {
    }
}
