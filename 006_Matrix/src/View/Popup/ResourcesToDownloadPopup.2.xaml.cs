using System;
using System.Collections.Generic;
using Matrix.Helpers;
using Matrix.View.Controls;
using Matrix.View.Controls.SourceableLayouts;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class ResourcesToDownloadPopup : PopupPage
    {

        /// <summary>
        /// Throws if the key is absent from application resources.
        /// </summary>
        static object FindResource(string key) {
            return Application.Current.Resources[key];
        }

        static string Translate(string key) {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        static ICollection<NewCommand> TapCommands(ReactiveLayout layout) {
            return (ICollection<NewCommand>)layout.GetValue(ReactiveLayout.TapCommandsListProperty);
        }
    }
}
