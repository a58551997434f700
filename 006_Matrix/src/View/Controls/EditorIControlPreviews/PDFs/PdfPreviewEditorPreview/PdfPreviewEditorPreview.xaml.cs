/*
 * Editor preview view for a PDF, built from compiled XAML, that on disposal also disposes its
 * bound preview view model.
 */
namespace Matrix.View.Controls.EditorIControlPreviews.PDFs.PdfPreviewEditorPreview;

#region Using Directives


using Xamarin.Forms.Xaml;

using Matrix.Shared.ViewModels.EditorIControlPreviews.PDFs;

#endregion

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PdfPreviewEditorPreview : EditorIControlPreviewBase
{
    #region Construction / Disposal

    public PdfPreviewEditorPreview()
    {
        this.InitializeComponent();
    }

    public override void Dispose()
    {
        base.Dispose();

        // If the binding context is unset or another type, the cast yields null and only the base
        // disposal runs.
        PdfPreviewEditorPreviewViewModel? previewViewModel = this.BindingContext as PdfPreviewEditorPreviewViewModel;
        if (previewViewModel is not null)
        {
            previewViewModel.Dispose();
            previewViewModel = null;
        }
    }

    #endregion
}
