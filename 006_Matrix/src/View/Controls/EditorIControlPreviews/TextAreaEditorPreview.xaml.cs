/*
 * Preview control for a text area editor, loaded from compiled XAML; disposal runs the base
 * cleanup first, then disposes the view model.
 */
using Matrix.Helpers;
using Matrix.View.Controls.EditorIControlPreviews.TimeAndDate.ClockEditorPreview;
using Matrix.Shared.ViewModels.EditorIControlPreviews;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextAreaEditorPreview : EditorIControlPreviewBase
    {
        public TextAreaEditorPreview()
        {
            InitializeComponent();
        }

        public override void Dispose()
        {
            base.Dispose();

            // The as cast yields null when no context is set or it is another type, and then
            // nothing more is disposed.
            var bindingContext = BindingContext as TextAreaEditorPreviewViewModel;

            if (bindingContext != null)
            {
                bindingContext.Dispose();
                bindingContext = null;
            }
        }
    }
}
