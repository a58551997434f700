/*
 * Code-behind for a popup page whose layout comes entirely from compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeAcquisitionPopup : PopupPage
    {
        public CodeAcquisitionPopup()
        {
            // Without this call the XAML-defined controls are never created.
            this.InitializeComponent();
        }
    }
}
