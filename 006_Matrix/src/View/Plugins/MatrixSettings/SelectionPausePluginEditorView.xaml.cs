/*
 * Popup page whose layout comes from XAML compiled at build time.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.MatrixSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectionPausePluginEditorView : PopupPage
    {
        public SelectionPausePluginEditorView()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
