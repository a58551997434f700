/*
 * Shows a browser control as a Xamarin.Forms view. The EditorIControl attribute links it to an
 * editor page, a configuration type and a view model type, and Description attributes give Italian
 * and US English text. The constructor loads the compiled XAML and then calls InitAsync, which
 * returns at once. Dispose disposes the view model only when the binding context is a
 * FavoriteWebsitePreviewViewModel.
 */
using System.Reflection;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Matrix.Services;

using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;


using System.Threading.Tasks;
using Matrix.Shared.Enums;
using Xamarin.Essentials;

namespace Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[Description("it-IT", "Visualizza un controllo browser per la navigazione")]
	[Description("us-US", "Shows a browser control")]
	[EditorIControl(typeof(FavoriteWebsitePreviewEditorView), typeof(FavoriteWebsitePreviewConfiguration), typeof(FavoriteWebsitePreviewViewModel), 1)]
	public partial class FavoriteWebsitePreview : ContentView, IControl, IPlayerIControl
	{
		/// <summary>
		/// Reads and writes of BindingContext through the player interface go to the view's own
		/// BindingContext.
		/// </summary>
		object IPlayerIControl.BindingContext { get => base.BindingContext; set => base.BindingContext = value; }

		public string Binder { get; set; }
		public string Binder1 { get; set; }
		public string Binder2 { get; set; }
		public string Binder3 { get; set; }
		public string Binder4 { get; set; }
		public object Value { get; set; }

		public object ControlImage { get; set; }
		public object Context { get; set; }

		public FavoriteWebsitePreview()
		{
			InitializeComponent();
			// The task is not awaited, but InitAsync finishes at once, so no work runs after the
			// constructor returns.
			InitAsync();
		}

		public void Dispose()
		{
			if (BindingContext is FavoriteWebsitePreviewViewModel favoriteMenuViewModel)
			{
				favoriteMenuViewModel.Dispose();
				favoriteMenuViewModel = null;
			}
		}

		void IControl.Focus()
		{
		}

		public async Task InitAsync()
		{
			return;
		}
	}
}
