using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Matrix.Functions;
using Matrix.Shared.Interfaces;
using Matrix.Helpers.Environment;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.Effects;
using Matrix.Helpers.Interface;
using Rg.Plugins.Popup.Pages;
using Matrix.ViewModels;
using Matrix.View.Controls;
using static Matrix.View.Controls.MouseOverContentView;

namespace Matrix.View.Popup
{
	/// <summary>
	///  Popup for the settings page
	///  </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPopup : PopupPage, IView
	{
		/// <summary>
		///  <see cref="SettingsPopup">
		///  </summary>
		public SettingsPopup()
		{
			InitializeComponent();
        }

		/// <summary>
		///  Template for a settings entry: a highlighted frame holding the entry's image and translated name
		///  </summary>
		private DataTemplate CreateSettingsItemTemplate()
		{
			// The factory runs once for each list entry, so every entry gets its own image, label
			// and highlight views rather than sharing one set.
			return new DataTemplate(() =>
			{
				var image = new Image
				{
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				image.SetBinding(Image.SourceProperty, "Image");

				var label = new Label
				{
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Style = (Style)FindStaticResource("TextStyleLight")
				};
				// The Name value goes through the translation converter each time the binding
				// updates, so entries show translated text rather than the raw key.
				label.SetBinding(Label.TextProperty, new Binding("Name", converter: (IValueConverter)FindStaticResource("TranslateConverter")));

				var stack = new StackLayout
				{
					HorizontalOptions = LayoutOptions.Center,
					Spacing = 10d,
					VerticalOptions = LayoutOptions.Center
				};
				stack.Children.Add(image);
				stack.Children.Add(label);

				// The hover highlight wraps the whole stack, so pointing at either the icon or the
				// label lights up the entry.
				var mouseOver = new MouseOverContentView
				{
					MouseOverBackgroundColor = (Color)FindStaticResource("SelectionColor"),
					Content = stack
				};

				var frame = new ThicknedFrame();
				frame.SetValue(ThicknedFrame.ContentTemplateProperty, mouseOver);
				return frame;
			});
		}

		/// <summary>
		///  Looks a resource up in the page first, then in the application
		///  </summary>
		private object FindStaticResource(string key)
		{
			// A page resource with the same key takes precedence over the application's, and a
			// page without resources falls through.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			// A key found in neither place makes this indexer throw rather than return null.
			return Application.Current.Resources[key];
		}
	}
}
