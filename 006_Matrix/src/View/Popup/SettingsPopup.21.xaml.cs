using Autofac;
using Matrix.Shared.Core;
using Matrix.Shared.Helpers;
using Matrix.Shared.Interfaces;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class SettingsPopup : PopupPage, IView
    {
    }
}
