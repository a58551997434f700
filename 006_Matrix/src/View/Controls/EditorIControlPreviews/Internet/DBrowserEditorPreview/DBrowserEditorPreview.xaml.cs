/*
 * Xamarin.Forms preview of a DBrowser control for the editor, with layout from compiled XAML. The
 * EditorIControl attribute ties it to the DBrowser editor view, conf and view model types. Dispose
 * runs the base cleanup and then disposes the DBrowser view model found in BindingContext.
 */
using Matrix.Shared.Interfaces;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Internet.DBrowserEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [EditorIControl(typeof(Matrix.View.Controls.IControls.Internet.DBrowser.DBrowserEditorView), typeof(Matrix.View.Controls.IControls.Internet.DBrowser.DBrowserConf), typeof(Matrix.View.Controls.IControls.Internet.DBrowser.DBrowserViewModel), 2)]
    public partial class DBrowserEditorPreview : EditorIControlPreviewBase, IEditorIControlPreview
    {
        public DBrowserEditorPreview()
        {
            InitializeComponent();
        }

        public override void Dispose()
        {
            base.Dispose();

            // The view model is taken from BindingContext, and the as-cast yields null for any
            // other type, which skips disposal.
            Matrix.View.Controls.IControls.Internet.DBrowser.DBrowserViewModel viewModel =
                BindingContext as Matrix.View.Controls.IControls.Internet.DBrowser.DBrowserViewModel;

            if (viewModel != null)
            {
                viewModel.Dispose();
                viewModel = null;
            }
        }
    }
}
