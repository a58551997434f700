/*
 * Looks up a Style by key in the popup's own resources first, then in the running application's
 * resources, and returns null if neither has it.
 */
using Matrix.Services;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Resources;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.CollectionView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Helpers;
using Matrix.Shared;
using Xamarin.Essentials;
using Style = Xamarin.Forms.Style;

namespace Matrix.View.Popup
{
    public partial class ImportPopup : PopupPage, IView
    {

        private Style GetResourceStyle(string key)
        {
            // A key found here wins even if it holds a non-Style value: the method then returns
            // null without checking the application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            // The null-conditional operator yields null when no application is current, so that
            // lookup is skipped.
            var appResources = Xamarin.Forms.Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
