/*
 * Looks up a resource by key, preferring the popup page's own dictionary and falling back to the
 * application-wide one.
 */
using Matrix.Shared.Interfaces;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Text
{
    public partial class TextEditorView : PopupPage, IView
    {

        private object FindResource(string key)
        {
            // A page-level entry overrides an application entry with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
