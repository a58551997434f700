/*
 * Editor preview view for a PDF reader, built from compiled XAML; disposal runs the base cleanup
 * first, then disposes the reader view model bound to it.
 */
namespace Matrix.View.Controls.EditorIControlPreviews.PDFs.PdfReaderEditorPreview;

#region Using Directives


using Xamarin.Forms.Xaml;

using Matrix.Shared.ViewModels.EditorIControlPreviews.PDFs;

#endregion

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PdfReaderEditorPreview : EditorIControlPreviewBase
{
    #region Construction / Disposal

    public PdfReaderEditorPreview()
    {
        this.InitializeComponent();
    }

    public override void Dispose()
    {
        base.Dispose();

        // A null or differently typed binding context is skipped without error.
        PdfReaderEditorPreviewViewModel? previewViewModel = this.BindingContext as PdfReaderEditorPreviewViewModel;
        if (previewViewModel is not null)
        {
            previewViewModel.Dispose();
            previewViewModel = null;
        }
    }

    #endregion
}
