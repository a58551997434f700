/*
 * Code-behind for a compiled-XAML audio player preview in the editor; disposing it runs the base
 * cleanup and then disposes the binding context's view model.
 */
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Audios;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Multimedia.Audios.AudioPlayerEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioPlayerEditorPreview : EditorIControlPreviewBase
    {
        public AudioPlayerEditorPreview()
        {
            InitializeComponent();
        }

        public override void Dispose()
        {
            base.Dispose();

            // A missing or differently typed binding context makes the cast null, so nothing
            // further is disposed.
            AudioPlayerEditorPreviewViewModel AudioPlayerEditorPreviewViewModel = BindingContext as AudioPlayerEditorPreviewViewModel;
            if (AudioPlayerEditorPreviewViewModel != null) { AudioPlayerEditorPreviewViewModel.Dispose(); AudioPlayerEditorPreviewViewModel = null; }
        }
    }
}
