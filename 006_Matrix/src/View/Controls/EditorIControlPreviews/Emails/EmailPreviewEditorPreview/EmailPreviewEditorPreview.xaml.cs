/*
 * Preview control compiled from XAML that, when disposed, also disposes its binding context if
 * that is an EmailPreviewEditorPreviewViewModel.
 */
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Matrix.Helpers;
using Matrix.Shared;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Emails;

namespace Matrix.View.Controls.EditorIControlPreviews.Emails.EmailPreviewEditorPreview
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EmailPreviewEditorPreview : EditorIControlPreviewBase
	{
		#region CONSTRUCTOR
		public EmailPreviewEditorPreview()
		{
			InitializeComponent();
		}
		#endregion
		#region DISPOSE OVERRIDE
		/// <summary>
		/// Base cleanup runs before the view model is disposed.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			// The as cast gives null for an absent or other-typed binding context, and that
			// context is then left undisposed.
			EmailPreviewEditorPreviewViewModel aEmailPreviewEditorPreviewViewModel = BindingContext as EmailPreviewEditorPreviewViewModel;
			if (aEmailPreviewEditorPreviewViewModel != null)
			{
				aEmailPreviewEditorPreviewViewModel.Dispose();
				aEmailPreviewEditorPreviewViewModel = null;
			}
		}
		#endregion
	}
}
