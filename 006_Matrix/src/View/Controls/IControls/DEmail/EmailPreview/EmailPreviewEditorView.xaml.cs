/*
 * Code-behind for the email preview editor page, which does nothing beyond loading its XAML.
 */
using Matrix.Shared;
using Matrix.Shared.Enums;
using Matrix.Shared.Utility.EmailHelper;
using Matrix.Shared.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace Matrix.View.Controls.IControls.DEmail.EmailPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailPreviewEditorView : ContentPage
    {
        public EmailPreviewEditorView()
        {
            // Builds the XAML-declared UI; named elements are null until this call has run.
            InitializeComponent();
        }
    }
}
