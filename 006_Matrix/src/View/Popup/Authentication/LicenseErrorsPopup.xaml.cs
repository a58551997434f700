/*
 * Code-behind for a popup page whose layout comes entirely from its XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup.Authentication
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicenseErrorsPopup : PopupPage
    {
        public LicenseErrorsPopup()
        {
            // Builds the controls declared in the matching XAML, which is compiled at build time.
            InitializeComponent();
        }
    }
}
