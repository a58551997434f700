/*
 * Code-behind for a picture preview editor preview control. The constructor loads its compiled
 * XAML. Dispose first runs the base cleanup, then removes this control's own bindings, and finally
 * disposes the view model.
 */
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Pictures;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Multimedia.Pictures.PicturePreviewEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PicturePreviewEditorPreview : EditorIControlPreviewBase
    {
        #region - - - - - - Constructors - - - - - -

        public PicturePreviewEditorPreview()
        {
            InitializeComponent();
        }

        #endregion


        #region - - - - - - Methods - - - - - -

        public override void Dispose()
        {
            base.Dispose();

            // Detaches the background and label text colour, size and font bindings so they stop
            // following their source.
            this.RemoveBinding(BackgroundColorProperty);
            PreviewLabel.RemoveBinding(Label.TextColorProperty);
            PreviewLabel.RemoveBinding(Label.FontSizeProperty);
            PreviewLabel.RemoveBinding(Label.FontFamilyProperty);

            if (BindingContext is PicturePreviewEditorPreviewViewModel vm) { vm.Dispose(); vm = null; }
        }

        #endregion
    }
}
