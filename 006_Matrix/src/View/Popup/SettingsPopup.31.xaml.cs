using Matrix.Services;
using Matrix.Services.Language;
using Matrix.Shared.Interfaces;
using Matrix.Utils;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Matrix.View.Popup
{
    public partial class SettingsPopup : PopupPage, IView
    {
    }
}
