using Matrix.Shared.Interfaces;
using MatrixZetaDisplayLighting;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JumpToCardEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
    }
}
