namespace Matrix.View.Plugins.Text
{
    using Rg.Plugins.Popup.Animations;
    using Rg.Plugins.Popup.Enums;
    using Rg.Plugins.Popup.Pages;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// The text editor view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetTenseEditorView : PopupPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetTenseEditorView"/> class.
        /// </summary>
        public SetTenseEditorView()
        {
            // Builds the XAML tree, so it must run before any named element such as CloseButton is
            // used; the bindings then resolve against the page's BindingContext.
            this.InitializeComponent();
        }
    }
}
