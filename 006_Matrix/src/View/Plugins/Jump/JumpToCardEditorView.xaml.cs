using Matrix.Shared.Interfaces;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class JumpToCardEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView {
    public JumpToCardEditorView() {
      // Must run first so XAML-defined controls exist before use.
      InitializeComponent();
      // Each card of the folder shows its content; the chosen one is the XAML's card with its Done.
      CardsList.ItemTemplate = CreateCurrentCardTemplate();
    }

    /// <summary>
    /// Hides the popup base's Context with "new"; reads and writes go straight to BindingContext.
    /// </summary>
    public new object Context { get { return this.BindingContext; } set { this.BindingContext = value; } }
  }
}
