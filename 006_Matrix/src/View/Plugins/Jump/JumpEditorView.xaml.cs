/*
 * Compiled-XAML popup page acting as a shared view, whose Context property reads and writes the
 * page's binding context.
 */
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JumpEditorView : Rg.Plugins.Popup.Pages.PopupPage, Shared.Interfaces.IView
    {
        public JumpEditorView()
        {
            // The handler is attached before InitializeComponent, so a BindingContext set while
            // the XAML loads also raises it.
            this.BindingContextChanged += JumpEditorView_BindingContextChanged;
            InitializeComponent();
        }


        private void JumpEditorView_BindingContextChanged(object sender, System.EventArgs e)
        {
            var ctx = BindingContext;
        }

        /// <summary>
        /// Reads and writes BindingContext directly, so assigning Context raises
        /// BindingContextChanged.
        /// </summary>
        public object Context
        {
            get { return BindingContext; }
            set { BindingContext = value; }
        }
        public System.Action OnCloseAction { get; set; }
    }
}
