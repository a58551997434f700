using Matrix.Model;
using Matrix.Model.ChatGPT;
using Matrix.Shared.Interfaces;
using Matrix.View.Custom;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JumpToGridEditorView : PopupPage, IView
    {
        /// <summary>
        /// Layout comes from the XAML markup; the base PopupPage shows this page as an overlay
        /// above the current screen.
        /// </summary>
        public JumpToGridEditorView()
        {
            // Loads the compiled XAML; named elements are null until this call returns.
            InitializeComponent();
        }
    }
}
