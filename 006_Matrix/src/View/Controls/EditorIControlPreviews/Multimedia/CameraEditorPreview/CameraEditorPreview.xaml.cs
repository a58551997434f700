/*
 * Code-behind for a camera preview control that loads its compiled XAML and, on Dispose, runs the
 * base cleanup before disposing its view model.
 */
using Matrix.Helpers;
using Matrix.Shared.ViewModels;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Camera;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Multimedia.CameraEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CameraEditorPreview : EditorIControlPreviewBase
    {
        public CameraEditorPreview()
        {
            InitializeComponent();
        }

        //Clean up resources.
        public override void Dispose()
        {
            base.Dispose();
            // Disposal happens only when the binding context is a CameraEditorPreviewViewModel; a
            // null or differently typed context skips it.
            if (BindingContext is CameraEditorPreviewViewModel vm)
            {
                vm.Dispose();
                vm = null;
            }
        }
    }
}
