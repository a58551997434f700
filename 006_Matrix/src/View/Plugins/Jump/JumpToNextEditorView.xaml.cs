/*
 * Popup page with compiled XAML whose IView Context property reads and writes BindingContext,
 * letting callers supply the bound object.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JumpToNextEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        public JumpToNextEditorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting Context replaces BindingContext, so the page's XAML bindings re-evaluate against
        /// the new object.
        /// </summary>
        public object Context { get => BindingContext; set => BindingContext = value; }
    }
}
