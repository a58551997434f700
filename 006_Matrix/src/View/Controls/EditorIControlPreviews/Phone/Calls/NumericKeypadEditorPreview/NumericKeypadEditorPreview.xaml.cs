/*
 * Compiled-XAML preview control for a numeric keypad editor: construction loads its markup, and
 * disposal releases base resources before disposing the bound keypad view model.
 */
using Matrix.Shared.ViewModels.EditorIControlPreviews.Phone.Calls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Phone.Calls.NumericKeypadEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumericKeypadEditorPreview : EditorIControlPreviewBase
    {
        public NumericKeypadEditorPreview()
        {
            InitializeComponent();
        }

        public override void Dispose()
        {
            base.Dispose();

            // Using "as" gives null when the binding context is missing or of another type, so
            // only a keypad view model is disposed.
            NumericKeypadEditorPreviewViewModel viewModel = BindingContext as NumericKeypadEditorPreviewViewModel;

            if(viewModel != null)
            {
                viewModel.Dispose();
                viewModel = null;
            }
        }
    }
}
