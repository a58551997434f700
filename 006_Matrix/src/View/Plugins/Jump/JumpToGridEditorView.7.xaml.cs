namespace Matrix.View.Plugins.Jump
{
    using Matrix.Shared.Interfaces;
    using Rg.Plugins.Popup.Pages;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JumpToGridEditorView : PopupPage, IView
    {
    }
}
