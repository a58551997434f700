/*
 * Preview control compiled from XAML whose Dispose also disposes the binding context when it is an
 * EmailReaderEditorPreviewViewModel.
 */
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Matrix.Helpers;
using Matrix.Shared;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Emails;

namespace  Matrix.View.Controls.EditorIControlPreviews.Emails.EmailReaderEditorPreview
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EmailReaderEditorPreview : EditorIControlPreviewBase
	{
		#region CONSTRUCTOR
		public EmailReaderEditorPreview()
		{
			// InitializeComponent loads the compiled XAML layout; this constructor does not set
			// the binding context.
			InitializeComponent();
		}
		#endregion
		#region DISPOSE OVERRIDE
		public override void Dispose()
		{
			base.Dispose();
			// Any other binding context type, or none, makes the cast null and skips disposal.
			EmailReaderEditorPreviewViewModel aEmailReaderEditorPreviewViewModel = BindingContext as EmailReaderEditorPreviewViewModel;
			if (aEmailReaderEditorPreviewViewModel != null)
			{
				aEmailReaderEditorPreviewViewModel.Dispose();
				aEmailReaderEditorPreviewViewModel = null;
			}
		}
		#endregion
	}
}
