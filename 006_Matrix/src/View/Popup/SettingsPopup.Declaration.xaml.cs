using Matrix.Shared.Interfaces;
using Rg.Plugins.Popup.Contracts;
using System;
using Windows.UI.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class SettingsPopup : Rg.Plugins.Popup.Pages.PopupPage, IView
    {

    }
}
