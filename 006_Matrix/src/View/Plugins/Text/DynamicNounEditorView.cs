/*
 * Defines a popup page whose content comes entirely from its compiled XAML markup.
 */
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using Matrix.Shared.Enums;
using Matrix.View.Controls;
using Matrix.Shared.ViewModels;

namespace Matrix.View.Plugins.Text
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicNounEditorView : PopupPage
    {
        public DynamicNounEditorView()
        {
            // Builds the XAML-declared controls; without this call the page shows nothing and
            // named elements stay null.
            InitializeComponent();
        }
    }
}
