using Rg.Plugins.Popup.Pages;

using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportPopup : PopupPage, Matrix.Shared.Interfaces.IView
    {
    }
}
