/*
 * Gives the editor popup two static lookups: a value from the application-wide resource dictionary
 * by key, and a translated string from a key via the translate markup extension.
 */
using ExtendedControls.ExtCollectionView.XForms.Control;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.HomeAutomation
{
    public partial class HomeAutomationEditorView : PopupPage, IView
	{

        private static object StaticResource(string key)
        {
            // Reads only application-level resources, not resources declared on this page.
            return Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // Runs the markup extension in code with no service provider, then casts its result to
            // string.
            return (string)((IMarkupExtension)new Matrix.Helpers.TranslateExtension { Text = key }).ProvideValue(null);
        }

	}
}
