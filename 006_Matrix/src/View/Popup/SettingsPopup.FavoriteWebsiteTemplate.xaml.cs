/*
 * Builds in code the view for one favorite website row of the settings popup. The row is a
 * fixed-height grid holding an image frame, a name and a URI label, edit and delete buttons, and a
 * thin separator. Styles and colors come from FindResource, which tries the page's resources
 * before the application's. Both buttons take their commands from the BindingContext of the
 * element named "UserSettingsPage" and pass the row's own item as the parameter, so the returned
 * view needs a website item as its BindingContext.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Matrix.Helpers;
using Matrix.Resources;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using MimeKit;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
	/// <summary>
	/// Settings popup.
	/// </summary>
	public partial class SettingsPopup : Rg.Plugins.Popup.Pages.PopupPage, IView
	{
		ContentView FavoritePopup = null;
		List<Xamarin.Forms.View> ConnectEmailElements = new List<Xamarin.Forms.View>();

		/// <summary>
		/// Looks up a static resource on this page, then on the application.
		/// </summary>
		/// <returns>The resource.</returns>
		/// <param name="key">Resource key.</param>
		object FindResource(string key)
		{
			// Resources can be null when the page has no dictionary of its own, so the application
			// dictionary is the fallback. A key missing from both dictionaries is not caught here.
			if (Resources != null && Resources.TryGetValue(key, out object value))
			{
				return value;
			}

			return Application.Current.Resources[key];
		}

		/// <summary>
		/// Loads the data template.
		/// </summary>
		/// <returns>The data template.</returns>
		Xamarin.Forms.View LoadFavoriteWebsiteTemplate()
		{
			var websiteImage = new Image
			{
				Aspect = Aspect.AspectFit
			};
			// Binding paths such as "Image", "Name" and "WebsiteUri" resolve against the row's
			// BindingContext, not the page.
			websiteImage.SetBinding(Image.SourceProperty, "Image");

			var imageFrame = new Frame
			{
				Style = (Style)FindResource("ListsWebsiteImageStyle"),
				Content = websiteImage
			};

			var nameLabel = new Label
			{
				LineBreakMode = LineBreakMode.TailTruncation,
				Style = (Style)FindResource("TextStyleLight"),
				VerticalOptions = LayoutOptions.End
			};
			nameLabel.SetBinding(Label.TextProperty, "Name");

			var uriLabel = new Label
			{
				LineBreakMode = LineBreakMode.TailTruncation,
				Style = (Style)FindResource("BoldHeaderText"),
				VerticalOptions = LayoutOptions.Start
			};
			// nameLabel stays in row 0 with End alignment and uriLabel sits in row 1 with Start
			// alignment, so the two lines meet at the middle of the row.
			Grid.SetRow(uriLabel, 1);
			uriLabel.SetBinding(Label.TextProperty, "WebsiteUri");

			var textGrid = new Grid
			{
				RowSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition(),
					new RowDefinition()
				},
				Children =
				{
					nameLabel,
					uriLabel
				}
			};
			// Column 1 is the only star column of cardGrid, so the text takes the width left after
			// the image and both buttons, and long text is cut at the tail.
			Grid.SetColumn(textGrid, 1);

			var editButton = new Matrix.View.Controls.ReactiveLayout
			{
				AutomationId = "Edit",
				ClassId = "FavoriteWebsite",
				Style = (Style)FindResource("ReactiveMiniRoundButton"),
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetColumn(editButton, 2);
			editButton.SetValue(Matrix.View.Controls.ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\EditMini.png"));
			editButton.SetValue(Matrix.View.Controls.ReactiveLayout.ItemsSpacingProperty, 5d);
			// The command source is looked up once, while the view is built, so the
			// "UserSettingsPage" element must already be findable at that moment. The "." binding
			// hands the whole row item to the command.
			editButton.SetBinding(Matrix.View.Controls.ReactiveLayout.TapCommandProperty, new Binding("BindingContext.EditFavoriteWebsiteCommand", source: FindByName("UserSettingsPage")));
			editButton.SetBinding(Matrix.View.Controls.ReactiveLayout.TapCommandParameterProperty, new Binding("."));
			// The Tapped handler runs as well as the bound command.
			editButton.Tapped += FavoriteWebsiteEditButton_Tapped;

			var deleteButton = new Matrix.View.Controls.ReactiveLayout
			{
				AutomationId = "DeleteWebsite",
				FillingColor = (Color)FindResource("RedColor"),
				MouseOverBorderColor = (Color)FindResource("RedColor"),
				Style = (Style)FindResource("ReactiveMiniRoundButton"),
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetColumn(deleteButton, 3);
			deleteButton.SetValue(Matrix.View.Controls.ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\BinMini.png"));
			deleteButton.SetValue(Matrix.View.Controls.ReactiveLayout.ItemsSpacingProperty, 5d);
			deleteButton.SetBinding(Matrix.View.Controls.ReactiveLayout.TapCommandProperty, new Binding("BindingContext.DeleteFavoriteWebsiteCommand", source: FindByName("UserSettingsPage")));
			deleteButton.SetBinding(Matrix.View.Controls.ReactiveLayout.TapCommandParameterProperty, new Binding("."));

			var cardGrid = new Grid
			{
				Padding = new Thickness(10, 0, 10, 0),
				ColumnSpacing = 10,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Center,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto }
				},
				Children =
				{
					imageFrame,
					textGrid,
					editButton,
					deleteButton
				}
			};
			// Row 0 is the star row and takes the 75-unit height left over by the separator's auto
			// row.
			Grid.SetRow(cardGrid, 0);

			var separator = new BoxView
			{
				Margin = new Thickness(10, 0, 10, 0),
				BackgroundColor = Color.LightGray,
				CornerRadius = new CornerRadius(1),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End
			};
			Grid.SetRow(separator, 1);

			var templateGrid = new Grid
			{
				HeightRequest = 75,
				RowSpacing = 0,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = GridLength.Auto }
				},
				Children =
				{
					cardGrid,
					separator
				}
			};

			// Each row gets its own name scope, so the same button names can be registered in
			// every row without clashing with each other or with the page.
			var nameScope = new NameScope();
			NameScope.SetNameScope(templateGrid, nameScope);
			((INameScope)nameScope).RegisterName("FavoriteWebsiteEditButton", editButton);
			// StyleId is set to the registered name only when it has no value yet.
			if (editButton.StyleId == null)
			{
				editButton.StyleId = "FavoriteWebsiteEditButton";
			}
			((INameScope)nameScope).RegisterName("FavoriteWebsiteDeleteButton", deleteButton);
			if (deleteButton.StyleId == null)
			{
				deleteButton.StyleId = "FavoriteWebsiteDeleteButton";
			}

			// Each call returns a new, unshared tree, so every row needs its own call.
			return templateGrid;
		}
	}
}
