/*
 * Resolves a resource key against the popup page's own dictionary first, then the application-wide
 * one, so page-level entries shadow global ones.
 */
using System.Collections.Generic;
using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Matrix.View.Popup
{
    public partial class ImportPopup : PopupPage, IView
    {

        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // Skipped when no current application exists.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            // A key absent from both throws rather than returning null.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
