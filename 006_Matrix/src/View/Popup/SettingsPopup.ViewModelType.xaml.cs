/*
 * Maps the settings popup to its view model and passes a tapped row's label text to OpenCommand.
 */
using System;
using Matrix.Shared;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using Matrix.ViewModels;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup;

public partial class SettingsPopup : PopupPage, IView
{
    public Type ViewModelType => typeof(SettingsViewModel);
    
    private void OnTapGestureRecognizerTapped(object sender, EventArgs e)
    {
        // The sender must be a MouseOverContentView wrapping a StackLayout whose first child is a
        // Label, or a cast throws.
        var commandParameter = ((Label)((StackLayout)((MouseOverContentView)sender).Content).Children[0]).Text;
        // No command runs if the label text or BindingContext is null.
        if (commandParameter != null)
        {
            ((SettingsViewModel)BindingContext)?.OpenCommand.Execute(commandParameter);
        }
    }
}
