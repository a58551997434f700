/*
 * Defines a popup page whose layout comes from its paired XAML, compiled at build time.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Text;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WriteCustomTextEditorView : PopupPage
{
    public WriteCustomTextEditorView()
    {
        // Builds the controls declared in the XAML; this must run before they are used.
        InitializeComponent();
	}
}
