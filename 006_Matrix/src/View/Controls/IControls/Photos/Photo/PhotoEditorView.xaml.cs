/*
 * A popup page built from compiled XAML, named as the Photo control's editor, carrying an
 * arbitrary Context object.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.Photos.Photo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoEditorView : Rg.Plugins.Popup.Pages.PopupPage
    {
        public object Context { get; set; }

        public PhotoEditorView()
        {
            InitializeComponent();
        }
    }
}
