using System.Collections.Generic;
using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Matrix.View.Popup
{
    public partial class ImportPopup : PopupPage, IView
    {
        private DataTemplate CreateGridPreviewTemplate()
        {
            // Builds a new, separate tree each time an item is realized, with its own name scope,
            // so every card can register the same name without clashing.
            return new DataTemplate(() =>
            {
                var layout = new AutoresizeLayout();
                var nameScope = new NameScope();
                NameScope.SetNameScope(layout, nameScope);
                layout.SetValue(AutoresizeLayout.EntityPreviewProperty, true);

                var previewImage = new Image
                {
                    Source = ImageSource.FromFile("Images\\AnteprimaStruttura.png"),
                    Aspect = Aspect.AspectFill
                };
                ((INameScope)nameScope).RegisterName("SelectedGridPreviewImage", previewImage);
                // Sets StyleId to the registered name only when nothing else has set one, so an
                // existing StyleId is kept.
                if (previewImage.StyleId == null)
                {
                    previewImage.StyleId = "SelectedGridPreviewImage";
                }

                var previewGrid = new Grid();
                previewGrid.Children.Add(previewImage);

                var previewBorder = new SfBorder
                {
                    CornerRadius = new Thickness(7),
                    BorderColor = (Color)FindStaticResource("SecondaryColorLightTheme"),
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(10, 10, 10, -6),
                    Content = previewGrid
                };

                var iconImage = new Image
                {
                    Source = ImageSource.FromFile("Images\\StrutturaMini.png"),
                    HeightRequest = 20,
                    WidthRequest = 20,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.Style = (Style)FindStaticResource("TextStyleDark");
                nameLabel.FontSize = 15;
                nameLabel.VerticalOptions = LayoutOptions.Center;
                nameLabel.HorizontalOptions = LayoutOptions.Start;

                var captionStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 0, 10, 0)
                };
                Grid.SetRow(captionStack, 1);
                captionStack.Children.Add(iconImage);
                captionStack.Children.Add(nameLabel);

                var cardGrid = new Grid();
                // Star heights 80 and 20 split the card height 80% preview and 20% caption, for
                // example 160 and 40 on a 200-unit card.
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
                cardGrid.Children.Add(previewBorder);
                cardGrid.Children.Add(captionStack);

                var cardBorder = new SfBorder
                {
                    CornerRadius = new Thickness(10),
                    BorderColor = (Color)FindStaticResource("SecondaryColorLightTheme"),
                    BackgroundColor = (Color)FindStaticResource("SecondaryColorLightTheme"),
                    Margin = new Thickness(15),
                    Content = cardGrid
                };

                var outerGrid = new Grid();
                outerGrid.Children.Add(cardBorder);

                // The card tree becomes the layout's content template, and EntityPreview above
                // marks this layout as a preview card.
                layout.SetValue(AutoresizeLayout.ContentTemplateProperty, outerGrid);
                return layout;
            });
        }

        /// <summary>
        /// Looks up a resource key first in this page's own resources, then in the application-wide
        /// resources, so a page-level entry overrides an app-level one with the same key. Throws
        /// KeyNotFoundException when neither has the key.
        /// </summary>
        private object FindStaticResource(string key)
        {
            // Resources can be null on a page that has no dictionary, so it is checked before the
            // lookup.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
