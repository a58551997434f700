/*
 * Code-behind for a compiled XAML editor preview of a video. Dispose runs the base cleanup, then
 * removes the bindings on this control's background color and on PreviewLabel's text color, font
 * size and font family, then disposes the bound view model.
 */
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Videos;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Multimedia.Videos.VideoPreviewEditorPreview
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VideoPreviewEditorPreview : EditorIControlPreviewBase
	{
        public VideoPreviewEditorPreview()
		{
			InitializeComponent();
        }

		public override void Dispose()
		{
            base.Dispose();

			// These bindings are removed before the view model is disposed, so they no longer
			// track a disposed source.
			this.RemoveBinding(global::Xamarin.Forms.VisualElement.BackgroundColorProperty);
			PreviewLabel.RemoveBinding(global::Xamarin.Forms.Label.TextColorProperty);
			PreviewLabel.RemoveBinding(global::Xamarin.Forms.Label.FontSizeProperty);
			PreviewLabel.RemoveBinding(global::Xamarin.Forms.Label.FontFamilyProperty);

            // A binding context of any other type, or none, leaves nothing to dispose here.
            VideoPreviewEditorPreviewViewModel vm = this.BindingContext as VideoPreviewEditorPreviewViewModel;
            if (vm != null)
            {
                vm.Dispose();
                vm = null;
            }
        }
    }
}
