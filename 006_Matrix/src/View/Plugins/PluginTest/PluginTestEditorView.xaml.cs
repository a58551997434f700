/*
 * Popup page built from compiled XAML whose Context property passes straight through to its
 * binding context, plus a settable Action callers may assign.
 */
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.PluginTest
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PluginTestEditorView : PopupPage, Matrix.Shared.Interfaces.IView
	{
		public Action OnCloseAction { get; set; }
		/// <summary>
		/// Reads and writes BindingContext directly, so setting Context re-evaluates the page's
		/// XAML bindings against the new object.
		/// </summary>
		public object Context
		{
			get { return this.BindingContext; }
			set { this.BindingContext = value; }
		}
		public PluginTestEditorView()
		{
			InitializeComponent();
		}
	}
}
