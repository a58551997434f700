/*
 * A popup page that exposes its binding context as Context and, when that context is a
 * ShortcutViewModel, has it listen for key presses only while the page is on screen.
 */
using System;
using Matrix.Shared.Interfaces;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Matrix.Shared.Plugins.Shortcut;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Matrix.View.Plugins.Shortcut
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShortcutEditorView : PopupPage, IView
	{
		public Action OnCloseAction { get; set; }


		public ShortcutEditorView ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Hides an inherited Context member; reads and writes pass straight through to
		/// BindingContext.
		/// </summary>
		public new object Context {
			get {
				return base.BindingContext;
			}
			set {
				base.BindingContext = value;
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Any other context type, or null, gets no key listening.
			if (base.BindingContext is ShortcutViewModel viewModel)
			{
				viewModel.StartListeningForKeyDown();
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			if (base.BindingContext is ShortcutViewModel viewModel)
			{
				viewModel.StopListeningForKeyDown();
			}
		}
	}
}
