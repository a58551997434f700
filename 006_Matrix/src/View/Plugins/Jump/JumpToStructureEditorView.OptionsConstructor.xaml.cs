/*
 * Gives the structure-editor jump popup page a constructor that takes StructureEditorJumpOptions.
 * The constructor's body is empty.
 */
using Matrix.Shared.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpToStructureEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        public JumpToStructureEditorView(StructureEditorJumpOptions options)
        {
        }
    }
}
