using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    [XamlCompilation( XamlCompilationOptions.Compile ) ]
    public partial class StructureSetsView : Controls.DisposableContent
    {
        /// <summary>
        /// InitializeComponent loads the compiled XAML layout; must run before accessing named
        /// elements.
        /// </summary>
        public StructureSetsView()
        {
            this.InitializeComponent();
        }
    }
}
