/*
 * A XAML-compiled preview control that builds its UI from markup and, when disposed, cleans up its
 * base class and then disposes the contact editor view model held as its binding context.
 */
using Matrix.Helpers;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Contacts;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Contacts.ContactEditorEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactEditorEditorPreview : EditorIControlPreviewBase
    {
        public ContactEditorEditorPreview()
        {
            InitializeComponent();
        }

        public override void Dispose()
        {
            base.Dispose();

            // The as cast yields null when no binding context is set or it is another type, so the
            // view model disposal is skipped.
            ContactEditorEditorPreviewViewModel vm = BindingContext as ContactEditorEditorPreviewViewModel;

            if (vm != null)
            {
                vm.Dispose();
                vm = null;
            }
        }
    }
}
