/*
 * Code-behind for a popup page from the Rg.Plugins.Popup library, with its layout in XAML that is
 * compiled at build time.
 */
using Matrix.View.Controls;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressBarPopup : PopupPage
    {
        public ProgressBarPopup()
        {
            // Builds the controls declared in the paired XAML, so the page has no content without
            // this call.
            InitializeComponent();
        }
    }
}
