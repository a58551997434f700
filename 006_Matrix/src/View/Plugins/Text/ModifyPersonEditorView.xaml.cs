/*
 * Code-behind for a view whose XAML markup is compiled at build time.
 */
using Matrix.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Text
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModifyPersonEditorView
    {
        public ModifyPersonEditorView()
        {
            // Builds the element tree from the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
