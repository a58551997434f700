/*
 * Popup page whose content comes from its compiled XAML, built in the constructor.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Text;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MatrixAITranslateEditorView : PopupPage
{
    public MatrixAITranslateEditorView()
    {
        // Named XAML elements stay null until this call finishes.
        InitializeComponent();
    }
}
