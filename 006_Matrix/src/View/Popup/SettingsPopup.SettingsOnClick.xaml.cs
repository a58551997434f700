/*
 * Closes this popup via StopPopup when its settings control is clicked, but only while the page
 * still has a position in the popup stack.
 */
using System;
using System.Collections.ObjectModel;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup;

public partial class SettingsPopup : PopupPage, IView
{

    private async void Settings_OnClick(object sender, EventArgs e)
    {
        // Exceptions are swallowed because an async void handler has no caller to pass them to.
        try
        {
            if (await PopupNavigation.Instance.GetPositionInPopupStackAsync(this) == -1)
                return;
            await StopPopup();
        }
        catch
        {
        }
    }
}
