using Matrix.ViewModel;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Matrix.View.Popup;
using Syncfusion.XForms.Buttons;
using Matrix.View.UserControl;
using Matrix.View.Controls;
using Matrix.Shared.Interfaces;
using Matrix.View.Behaviors;
using Matrix.View.Chart;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportPopup : PopupPage, IView
    {
    }
}
