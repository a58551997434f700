/*
 * Code-behind for an audio preview control that loads its compiled XAML on construction and, on
 * Dispose, runs the base cleanup, detaches the bindings it holds, and then disposes its view
 * model.
 */
using Matrix.Helpers;
using Matrix.Shared.ViewModels;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Audios;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Multimedia.Audios.AudioPreviewEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioPreviewEditorPreview : EditorIControlPreviewBase
    {
        public AudioPreviewEditorPreview()
        {
            // This builds the XAML-declared elements, including PreviewLabel, whose bindings
            // Dispose later removes.
            InitializeComponent();
        }

        //Clean up resources.
        public override void Dispose()
        {
            base.Dispose();
            RemoveBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty);
            PreviewLabel.RemoveBinding(Xamarin.Forms.Label.TextColorProperty);
            PreviewLabel.RemoveBinding(Xamarin.Forms.Label.FontSizeProperty);
            PreviewLabel.RemoveBinding(Xamarin.Forms.Label.FontFamilyProperty);
            // The view model is disposed only when the binding context is an
            // AudioPreviewEditorPreviewViewModel; any other context, or null, is left alone.
            if (BindingContext is AudioPreviewEditorPreviewViewModel vm)
            {
                vm.Dispose();
                vm = null;
            }
        }
    }
}
