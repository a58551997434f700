/*
 * Editor preview control for a single image, with its layout built from compiled XAML. Dispose
 * runs the base cleanup first, then disposes the bound image preview view model.
 */
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Images;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Multimedia.Images.ImagePreviewEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePreviewEditorPreview : EditorIControlPreviewBase
    {
        #region Constructors

        public ImagePreviewEditorPreview() : base()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        public override void Dispose()
        {
            base.Dispose();

            // A null or other-typed binding context fails this match, so only the base cleanup
            // runs.
            if (BindingContext is ImagePreviewEditorPreviewViewModel viewModel)
            {
                viewModel.Dispose();
                viewModel = null;
            }
        }

        #endregion Methods
    }
}
