/*
 * Code-behind for a Rg.Plugins.Popup popup page whose layout is declared in paired XAML compiled
 * at build time.
 */
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Animations;

namespace Matrix.View.Plugins.Multimedia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeMultimediaRootFolderEditorView : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ChangeMultimediaRootFolderEditorView()
        {         
            // Builds the XAML-declared controls; named elements stay unset until this call
            // returns.
            InitializeComponent();
        }
    }
}
