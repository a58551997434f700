/*
 * Code-behind for a picture viewer editor preview control that loads its compiled XAML. Dispose
 * runs the base cleanup before disposing the binding context.
 */
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Pictures;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Multimedia.Pictures.PictureViewerEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PictureViewerEditorPreview : EditorIControlPreviewBase
    {
        #region - - - - - - Constructors - - - - - -

        public PictureViewerEditorPreview()
        {
            InitializeComponent();
        }

        #endregion


        #region - - - - - - Methods - - - - - -

        public override void Dispose()
        {
            base.Dispose();

            // Only a matching view model is disposed. A null or other binding context is left
            // untouched.
            if (BindingContext is PictureViewerEditorPreviewViewModel vm) { vm.Dispose(); vm = null; }
        }

        #endregion
    }
}
