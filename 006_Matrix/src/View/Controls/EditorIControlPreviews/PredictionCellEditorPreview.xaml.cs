/*
 * Code-behind for a compiled XAML preview that an attribute links to the prediction cell editor,
 * its configuration and its preview view model. Construction loads the XAML. Dispose detaches the
 * bindings on this view and on PreviewLabel, then disposes the bound view model.
 */
using Matrix.Helpers;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.Shared.ViewModels.EditorIControlPreviews;
using Matrix.View.Controls.IControls.PredictionCell;
using Xamarin.Forms;

namespace Matrix.View.Controls.EditorIControlPreviews
{
    using Xamarin.Forms.Xaml;

    [EditorIControl(typeof(PredictionCellEditor), typeof(PredictionCellConf), typeof(PredictionCellEditorPreviewViewModel), 2)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PredictionCellEditorPreview : EditorIControlPreviewBase
    {
        public PredictionCellEditorPreview()
        {
            this.InitializeComponent();
        }

        public override void Dispose()
        {
            base.Dispose();
            // Background, text colour, font size and font family bindings are removed before the
            // view model is disposed, so the view no longer reads from it.
            this.RemoveBinding(BackgroundColorProperty);
            PreviewLabel.RemoveBinding(Label.TextColorProperty);
            PreviewLabel.RemoveBinding(Label.FontSizeProperty);
            PreviewLabel.RemoveBinding(Label.FontFamilyProperty);

            // Only a PredictionCellEditorPreviewViewModel context is disposed; a null or other
            // context is left untouched.
            if (this.BindingContext is PredictionCellEditorPreviewViewModel Model)
            {
                Model.Dispose();
                Model = null;
            }
        }
    }
}
