using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Phone.Calls.CurrentPhoneCallInfoEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CurrentPhoneCallInfoEditorPreview : EditorIControlPreviewBase
    {
        ///<summary>
        ///Instantiates an instance of the view
        ///</summary>
        public CurrentPhoneCallInfoEditorPreview()
        {
            this.InitializeComponent();
        }

        ///<summary>
        ///Dispose of the view and its view model
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // The cast yields null when the binding context is unset or holds another type, so
            // only a view model of this exact type gets disposed here.
            var viewModel = this.BindingContext as Matrix.Shared.ViewModels.EditorIControlPreviews.Phone.Calls.CurrentPhoneCallInfoEditorPreviewViewModel;

            if (viewModel != null)
            {
                viewModel.Dispose();
                // This clears only the local variable; the BindingContext still references the
                // disposed view model.
                viewModel = null;
            }
        }
    }
}
