using Matrix.View.Controls;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridEditorView : DisposableContent
    {
        /// <summary>
        /// Popup content is defined in XAML and built by InitializeComponent.
        /// </summary>
        public GridEditorView()
        {
            InitializeComponent();
        }
    }
}
