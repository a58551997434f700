/*
 * Code-behind for an editor view that only loads its XAML layout and inherits all other behaviour
 * from DisposableContent.
 */
using Matrix.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadView : DisposableContent
    {
        public UploadView()
        {
            InitializeComponent();
        }
    }
}
