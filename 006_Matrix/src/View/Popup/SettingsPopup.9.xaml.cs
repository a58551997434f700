using Matrix.Shared.Interfaces;
using Rg.Plugins.Popup.Pages;

namespace Matrix.View.Popup
{
    public partial class SettingsPopup : PopupPage, IView
    {
    }
}
