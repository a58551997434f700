/*
 * Builds the item template for remote controller buttons: each item is a rounded frame, hidden
 * unless the item is available, holding a checkmark over a centered image and a translated name.
 * Styles and converters are resolved first from the popup's own resources, then from the
 * application's.
 */
using Matrix.View.Controls;
using Xamarin.Forms;

namespace Matrix.View.Popup.Settings.Views.HomeAutomation
{
	public partial class GetRemoteControllerPopup : MatrixPopup
	{
		private DataTemplate CreateRemoteControllerButtonTemplate()
		{
			return new DataTemplate(() =>
			{
				var frame = new ThicknedFrame
				{
					CornerRadius = 6f
				};
				// Hides the whole card, not just its content, when the bound IsAvailable is false.
				frame.SetBinding(VisualElement.IsVisibleProperty, "IsAvailable");

				var grid = new Grid
				{
					Padding = new Thickness(10d)
				};

				var checkedImage = new Image
				{
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.Start,
					Source = "Resources/Images/Checked.png"
				};
				checkedImage.SetBinding(VisualElement.IsVisibleProperty, "HasCode");
				grid.Children.Add(checkedImage);

				var stack = new StackLayout
				{
					Spacing = 10d,
					VerticalOptions = LayoutOptions.Center
				};

				var buttonImage = new Image
				{
					HorizontalOptions = LayoutOptions.Center
				};
				buttonImage.SetBinding(Image.SourceProperty, "Image");
				stack.Children.Add(buttonImage);

				var nameLabel = new Label
				{
					Style = (Style)GetStaticResource("TextStyleLight"),
					LineBreakMode = LineBreakMode.WordWrap,
					HorizontalOptions = LayoutOptions.Center
				};
				nameLabel.SetBinding(Label.TextProperty, new Binding("Name", converter: (IValueConverter)GetStaticResource("TranslateConverter")));
				stack.Children.Add(nameLabel);

				// Neither child gets a row or column, so the stack shares the grid's single cell
				// with the checkmark, which is overlaid at the top-left corner.
				grid.Children.Add(stack);

				var contentView = new MouseOverContentView
				{
					Content = grid
				};
				frame.SetValue(ThicknedFrame.ContentTemplateProperty, contentView);

				return frame;
			});
		}

		private object GetStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			// A key absent from both dictionaries is not caught here.
			return Application.Current.Resources[key];
		}
	}
}
