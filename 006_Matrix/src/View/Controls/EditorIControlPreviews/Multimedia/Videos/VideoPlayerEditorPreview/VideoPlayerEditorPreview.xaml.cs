/*
 * Code-behind for a compiled XAML editor preview of a video player. Dispose first runs the base
 * cleanup, then disposes the bound view model when it is a VideoPlayerEditorPreviewViewModel.
 */
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Videos;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Multimedia.Videos.VideoPlayerEditorPreview
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VideoPlayerEditorPreview : EditorIControlPreviewBase
    {
        public VideoPlayerEditorPreview()
		{
			InitializeComponent();
		}

		public override void Dispose()
		{
            base.Dispose();

            // The as cast yields null for any other or missing binding context, so disposal is
            // skipped then.
            VideoPlayerEditorPreviewViewModel vm = this.BindingContext as VideoPlayerEditorPreviewViewModel;
            if (vm != null)
            {
                vm.Dispose();
                vm = null;
            }
        }
    }
}
