/*
 * Editor preview control for an image slideshow, with its layout built from compiled XAML. Dispose
 * runs the base cleanup before disposing the bound slideshow view model, the same as the
 * single-image preview.
 */
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Images;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Multimedia.Images.ImageSlideshowEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageSlideshowEditorPreview : EditorIControlPreviewBase
    {
        #region Constructors

        public ImageSlideshowEditorPreview() : base()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        public override void Dispose()
        {
            base.Dispose();

            // The view model is disposed only when the binding context is a slideshow view model;
            // a null or other context is left alone.
            if (BindingContext is ImageSlideshowEditorPreviewViewModel viewModel)
            {
                viewModel.Dispose();
                viewModel = null;
            }
        }

        #endregion Methods
    }
}
