/*
 * Builds in code the visual tree for the selected grid's data template: a root stack with two home
 * icons toggled by IsStartingGrid, a bordered preview with image, shade, delete, edit and play
 * buttons and a name bar, and a tip label that depends on the license. Static resources are
 * resolved by walking parentValues and then the application resources. Named references such as
 * GridsViewName are resolved through the name scopes of that same parent chain. Bindings without a
 * source use the item's binding context, while commands bind to the BindingContext of the named
 * GridsView element, so parentValues must be assigned before LoadDataTemplate runs.
 */
using System.Collections.Generic;
using Matrix.Helpers;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
	public partial class GridsView : DisposableContent
	{
		private sealed partial class SelectedGridTemplate
		{
		    /// <summary>The template's parent chain, searched for resources.</summary>
		    internal object[] parentValues;

			/// <summary>
			/// Creates a fresh tree on every call and returns its root; any missing resource key or
			/// name makes the lookups throw KeyNotFoundException partway through construction.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var rootLayout = new StackLayout();
				var previewFrame = new ThicknedFrame();
				var editButton = new ReactiveLayout();
				var playButton = new ReactiveLayout();

				// The name scope hangs on the root so the three registered elements can be looked
				// up from it; StyleId is filled with the same name only when nothing set it
				// already.
				INameScope nameScope = new NameScope();
				NameScope.SetNameScope(rootLayout, nameScope);
				nameScope.RegisterName("SelectedGridPreview", previewFrame);
				if (previewFrame.StyleId == null)
				{
					previewFrame.StyleId = "SelectedGridPreview";
				}
				nameScope.RegisterName("EditGridReactive", editButton);
				if (editButton.StyleId == null)
				{
					editButton.StyleId = "EditGridReactive";
				}
				nameScope.RegisterName("PlayGridReactive", playButton);
				if (playButton.StyleId == null)
				{
					playButton.StyleId = "PlayGridReactive";
				}

				rootLayout.Margin = new Thickness(50);
				rootLayout.Spacing = 10;

				var startingGridImage = new Image();
				startingGridImage.Source = ImageSource.FromFile("Images\\HomeMiniN.png");
				startingGridImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsStartingGrid"));
				startingGridImage.VerticalOptions = LayoutOptions.Start;
				startingGridImage.HorizontalOptions = LayoutOptions.Center;
				rootLayout.Children.Add(startingGridImage);

				var homeImage = new Image();
				homeImage.Source = ImageSource.FromFile("Images\\HomeMini.png");
				homeImage.VerticalOptions = LayoutOptions.Start;
				homeImage.HorizontalOptions = LayoutOptions.Center;
				// Both images can't be visible at once because of the inverse converter; when this
				// one is shown it is fully transparent, so it still takes the same vertical space
				// and the preview does not jump between starting and other grids.
				homeImage.Opacity = 0;
				homeImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsStartingGrid", converter: (IValueConverter)FindResource("InverseBooleanConverter")));
				rootLayout.Children.Add(homeImage);

				previewFrame.SetValue(ThicknedFrame.BorderWidthProperty, new Thickness(5));
				previewFrame.SetValue(Frame.CornerRadiusProperty, 9f);
				previewFrame.BorderColor = (Color)FindResource("SecondaryColorLightTheme");
				previewFrame.SetValue(ThicknedFrame.BackgroundColorProperty, Color.White);
				previewFrame.VerticalOptions = LayoutOptions.FillAndExpand;

				var previewGrid = new Grid();
				previewGrid.Padding = new Thickness(10);
				// A double tap anywhere on the preview grid runs SelectedGridTappedCommand from
				// the item's own binding context.
				var doubleTap = new TapGestureRecognizer();
				doubleTap.NumberOfTapsRequired = 2;
				doubleTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedGridTappedCommand"));
				previewGrid.GestureRecognizers.Add(doubleTap);

				var previewImage = new Image();
				previewImage.Aspect = Aspect.AspectFill;
				previewImage.Margin = new Thickness(10);
				previewImage.SetBinding(Image.SourceProperty, new Binding("PreviewImage", converter: (IValueConverter)FindResource("DynamicImagePathConverter")));
				previewGrid.Children.Add(previewImage);

				// Children of previewGrid get no row or column, so they all share cell 0,0 and
				// overlap; adding order sets stacking, so image, shade, delete button, action
				// buttons and name bar are drawn in that order, each over the last.
				var shade = new BoxView();
				shade.BackgroundColor = Color.Black;
				shade.Opacity = 0.25;
				// The negative margin cancels the grid's padding of 10, so the shade covers the
				// full padded area rather than only the inner content.
				shade.Margin = new Thickness(-10);
				previewGrid.Children.Add(shade);

				var deleteButton = new ReactiveLayout();
				deleteButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\Bin.png"));
				deleteButton.Style = (Style)FindResource("ReactiveRoundButtonMedium");
				deleteButton.FillingColor = (Color)FindResource("RedColor");
				deleteButton.SetValue(ReactiveLayout.BorderColorProperty, Color.LightGray);
				deleteButton.SetValue(ReactiveLayout.MouseOverBorderColorProperty, Color.White);
				deleteButton.HorizontalOptions = LayoutOptions.End;
				deleteButton.VerticalOptions = LayoutOptions.Start;
				// The command comes from the GridsView's context found by name, while the
				// parameter "." passes the item itself, telling the command which grid to delete.
				deleteButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.DeleteCommand", source: FindByName("GridsViewName")));
				deleteButton.SetBinding(ReactiveLayout.TapCommandParameterProperty, new Binding("."));
				// Hides the delete button while the bound list count equals one; any other count
				// leaves it visible.
				var singleGridTrigger = new DataTrigger(typeof(ReactiveLayout));
				singleGridTrigger.Binding = new Binding("BindingContext.GridsList.Count", source: FindByName("GridsViewName"));
				singleGridTrigger.Value = "1";
				singleGridTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
				deleteButton.Triggers.Add(singleGridTrigger);
				previewGrid.Children.Add(deleteButton);

				var buttonsLayout = new StackLayout();
				buttonsLayout.Orientation = StackOrientation.Horizontal;
				buttonsLayout.Spacing = 10;
				buttonsLayout.VerticalOptions = LayoutOptions.Center;
				buttonsLayout.HorizontalOptions = LayoutOptions.Center;

				editButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\Edit.png"));
				editButton.Style = (Style)FindResource("ReactiveRoundButton75");
				// Edit and play visibility follow app-wide CanEdit and CanPlay flags rather than
				// anything on the item.
				editButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanEdit", source: AppViewModel.App));
				// Neither edit nor play sets a command parameter, so these commands act on
				// whatever the GridsView context treats as selected.
				editButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.EditSelectedGridCommand", source: FindByName("GridsViewName")));
				buttonsLayout.Children.Add(editButton);

				playButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\PlayFull.png"));
				playButton.Style = (Style)FindResource("ReactiveRoundButton75");
				playButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanPlay", source: AppViewModel.App));
				playButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.PlaySelectedGridCommand", source: FindByName("GridsViewName")));
				buttonsLayout.Children.Add(playButton);
				previewGrid.Children.Add(buttonsLayout);

				var nameAndOptionsGrid = new Grid();
				// The name frame takes the remaining width and the options button only as much as
				// it needs.
				nameAndOptionsGrid.ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				};
				nameAndOptionsGrid.ColumnSpacing = 10;
				nameAndOptionsGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
				nameAndOptionsGrid.VerticalOptions = LayoutOptions.End;

				var nameFrame = new Frame();
				nameFrame.Padding = new Thickness(0);
				nameFrame.SetValue(Frame.CornerRadiusProperty, 6f);
				nameFrame.HorizontalOptions = LayoutOptions.Start;
				nameFrame.VerticalOptions = LayoutOptions.End;
				nameFrame.BackgroundColor = (Color)FindResource("SecondaryColorLightTheme");

				var nameLayout = new StackLayout();
				nameLayout.Orientation = StackOrientation.Horizontal;
				nameLayout.Margin = new Thickness(5);

				var gridIcon = new Image();
				gridIcon.Source = ImageSource.FromFile("Images\\GridMini.png");
				gridIcon.VerticalOptions = LayoutOptions.Center;
				gridIcon.HorizontalOptions = LayoutOptions.Start;
				nameLayout.Children.Add(gridIcon);

				var nameLabel = new Label();
				nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
				nameLabel.Style = (Style)FindResource("TextStyleDark");
				nameLabel.VerticalOptions = LayoutOptions.Center;
				nameLabel.HorizontalOptions = LayoutOptions.Start;
				// Long grid names are cut at the end instead of wrapping, keeping the bar on one
				// line.
				nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
				nameLayout.Children.Add(nameLabel);

				nameFrame.Content = nameLayout;
				nameAndOptionsGrid.Children.Add(nameFrame);

				var optionsButton = new ReactiveLayout();
				optionsButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\MenuMini.png"));
				optionsButton.Style = (Style)FindResource("ReactiveMenuButton");
				optionsButton.SetValue(ReactiveLayout.BorderColorProperty, Color.LightGray);
				optionsButton.SetValue(ReactiveLayout.MouseOverBorderColorProperty, Color.White);
				optionsButton.FillingColor = (Color)FindResource("SecondaryColorLightTheme");
				optionsButton.HorizontalOptions = LayoutOptions.End;
				optionsButton.VerticalOptions = LayoutOptions.Center;
				// Places the options button in the auto-sized second column, to the right of the
				// name.
				Grid.SetColumn(optionsButton, 1);
				optionsButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.ShowEntityOptionsMatrixPopupCommand", source: FindByName("GridsViewName")));
				nameAndOptionsGrid.Children.Add(optionsButton);
				previewGrid.Children.Add(nameAndOptionsGrid);

				// The finished preview grid is handed to the frame through its ContentTemplate
				// property, and the frame in turn is handed to the AutoresizeLayout the same way.
				previewFrame.SetValue(ThicknedFrame.ContentTemplateProperty, previewGrid);

				var contentLayout = new AutoresizeLayout();
				contentLayout.SetValue(AutoresizeLayout.ContentTemplateProperty, previewFrame);
				rootLayout.Children.Add(contentLayout);

				var tipLabel = new Label();
				tipLabel.Style = (Style)FindResource("DirectionsTextStyleLight");
				tipLabel.HorizontalOptions = LayoutOptions.Center;
				// Hidden by default; only a license type of "Full" or "Player" makes a trigger
				// show it with the matching translated text, and any other value leaves it hidden.
				tipLabel.IsVisible = false;

				var fullLicenseTrigger = new DataTrigger(typeof(Label));
				fullLicenseTrigger.Value = "Full";
				fullLicenseTrigger.Binding = new Binding("CurrentLicenseType", source: AppViewModel.App);
				fullLicenseTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = Translate("EditSelectedGridTip") });
				fullLicenseTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
				tipLabel.Triggers.Add(fullLicenseTrigger);

				var playerLicenseTrigger = new DataTrigger(typeof(Label));
				playerLicenseTrigger.Value = "Player";
				playerLicenseTrigger.Binding = new Binding("CurrentLicenseType", source: AppViewModel.App);
				playerLicenseTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = Translate("PlaySelectedGridTip") });
				playerLicenseTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
				tipLabel.Triggers.Add(playerLicenseTrigger);

				rootLayout.Children.Add(tipLabel);
				return rootLayout;
			}

			private static object Translate(string text)
			{
				// The text is translated once while the template is built, with a null service
				// provider passed to ProvideValue.
				return new TranslateExtension { Text = text }.ProvideValue(null);
			}

			private object FindResource(string key)
			{
				// Parents are checked in array order and the first hit wins; for example, a key
				// defined both on a parent and in the application yields the parent's value.
				// Parents that are not VisualElements or have null Resources are skipped.
				foreach (var parent in parentValues)
				{
										if (parent is VisualElement provider && provider.Resources != null && provider.Resources.TryGetValue(key, out var value))
					{
						return value;
					}
				}
				// The application dictionary is the last place checked before the lookup fails.
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
				{
					return applicationValue;
				}
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}

			private object FindByName(string name)
			{
				// A parent without a name scope gives null through the conditional access and is
				// passed over, as is a scope that does not contain the name; the first non-null
				// result is returned.
				foreach (var parent in parentValues)
				{
					if (parent is BindableObject bindable)
					{
						var value = NameScope.GetNameScope(bindable)?.FindByName(name);
						if (value != null)
						{
							return value;
						}
					}
				}
				throw new KeyNotFoundException($"Can not find the object referenced by {name}");
			}
		}
	}
}
