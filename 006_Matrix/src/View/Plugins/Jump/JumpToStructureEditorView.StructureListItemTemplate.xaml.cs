/*
 * Builds the data template for each entry in the structure list. Each entry is an auto-resizing
 * layout that wraps a thick-bordered frame holding a two-row grid. The top row shows a preview
 * image under a dark overlay, with a centred next button. The bottom row is a footer with a
 * structure icon and the item's name. Colours, styles, the image converter and the overlay opacity
 * come from FindResource lookups, and the button's command comes from MainSwap.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;

using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;

using Rg.Plugins.Popup.Pages;

using Matrix.Helpers;
using Grid = Xamarin.Forms.Grid;
using Style = Xamarin.Forms.Style;

namespace Matrix.View.Plugins.Jump
{
	public partial class JumpToStructureEditorView : PopupPage, IView
	{
		private DataTemplate CreateStructureListItemTemplate()
		{
			// The factory runs once per displayed item, so each item gets fresh controls and its
			// own name scope; bindings without a source resolve against that item's
			// BindingContext.
			return new DataTemplate(() =>
			{
				var layout = new AutoresizeLayout();
				var structureListItem = new ThicknedFrame();
				var embeddedNextButton = new ReactiveLayout();

				INameScope nameScope = new NameScope();
				// The scope is attached to the root layout so that the two registered names
				// resolve only within this item; each StyleId repeats the registered name.
				NameScope.SetNameScope(layout, nameScope);
				nameScope.RegisterName("StructureListItem", structureListItem);
				structureListItem.StyleId = "StructureListItem";
				nameScope.RegisterName("EmbeddedNextButton", embeddedNextButton);
				embeddedNextButton.StyleId = "EmbeddedNextButton";

				layout.SetValue(AutoresizeLayout.EntityPreviewProperty, true);

				structureListItem.SetValue(Frame.CornerRadiusProperty, 6f);
				// Thickness takes left, top, right and bottom, so the border is 5 on three sides
				// and absent at the bottom.
				structureListItem.SetValue(ThicknedFrame.BorderWidthProperty, new Thickness(5, 5, 5, 0));
				structureListItem.BorderColor = (Color)FindResource("ElectricBlue");

				var mainGrid = new Grid { RowSpacing = 0 };
				// Star heights split the space 80:20; for example, a 200-unit-tall item gives 160
				// to the preview and 40 to the footer.
				mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
				mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });

				var previewFrame = new Frame
				{
					CornerRadius = 3,
					BackgroundColor = Color.White,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Padding = new Thickness(0)
				};
				// The inner frame follows the outer frame's BorderColor, so a colour change on the
				// item border carries into the preview border.
				previewFrame.SetBinding(Frame.BorderColorProperty, new Binding("BorderColor", source: structureListItem));

				var previewGrid = new Grid();

				var previewImage = new Image { Aspect = Aspect.AspectFill };
				previewImage.SetBinding(Image.SourceProperty, new Binding("PreviewImage", converter: (IValueConverter)FindResource("DynamicImagePathConverter")));
				previewGrid.Children.Add(previewImage);

				// Child order sets stacking: the overlay covers the image, and the button, added
				// last, sits above both.
				var shadow = new BoxView { Color = Color.Black };
				shadow.Opacity = (double)FindResource("EntityPreviewBackgroundShadow");
				previewGrid.Children.Add(shadow);

				embeddedNextButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\FrecciaDestra.png"));
				embeddedNextButton.Style = (Style)FindResource("ReactiveRoundButton");
				embeddedNextButton.VerticalOptions = LayoutOptions.Center;
				embeddedNextButton.HorizontalOptions = LayoutOptions.Center;
				// The command is bound to MainSwap rather than the item, so every item's button
				// triggers the same swap command.
				embeddedNextButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("SwapContentsCommand", source: MainSwap));
				previewGrid.Children.Add(embeddedNextButton);

				previewFrame.Content = previewGrid;
				mainGrid.Children.Add(previewFrame);

				var footer = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Margin = new Thickness(5)
				};
				// The footer goes in row 1; previewFrame has no row set and so stays in row 0.
				Grid.SetRow(footer, 1);

				var structureIcon = new Image
				{
					Source = ImageSource.FromFile("Images\\StructureMini.png"),
					HeightRequest = 20,
					WidthRequest = 20,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Start
				};
				footer.Children.Add(structureIcon);

				var nameLabel = new Label();
				nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
				nameLabel.Style = (Style)FindResource("TextStyleDark");
				nameLabel.FontSize = 15;
				nameLabel.VerticalOptions = LayoutOptions.Center;
				nameLabel.HorizontalOptions = LayoutOptions.Start;
				footer.Children.Add(nameLabel);

				mainGrid.Children.Add(footer);

				structureListItem.Content = mainGrid;
				layout.SetValue(AutoresizeLayout.ContentTemplateProperty, structureListItem);

				return layout;
			});
		}
	}
}
