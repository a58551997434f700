/*
 * Editor page named by DCamera's EditorIControl attribute; its constructor only loads the compiled
 * XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.DCamera
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DCameraEditor : ContentPage
    {
        public DCameraEditor()
        {
            InitializeComponent();
        }
    }
}
