/*
 * Builds the item template for set entries in this popup. Each item is a light-gray rounded card:
 * a preview image in the top row and, in the bottom row, a footer with an icon and the item's
 * Name. The card is handed to an AutoresizeLayout, with the entity-preview flag set, and that
 * layout is returned as the item's root.
 */
using Matrix.Helpers;
using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class ImportPopup : PopupPage, IView
    {
        private DataTemplate CreateSetTemplate()
        {
            // The factory runs once for each item that is shown, so every item gets its own
            // controls.
            return new DataTemplate(() =>
            {
                var previewImage = new Image
                {
                    Source = "Images\\AnteprimaSet.png",
                    Aspect = Aspect.AspectFill
                };

                var previewGrid = new Grid();
                previewGrid.Children.Add(previewImage);

                // The bottom margin of -6 lets the preview border reach 6 units past the bottom
                // edge of its row, toward the footer.
                var previewBorder = new SfBorder
                {
                    CornerRadius = new Thickness(10),
                    BorderColor = Color.LightGray,
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(10, 10, 10, -6),
                    Content = previewGrid
                };

                var setIcon = new Image
                {
                    Source = "Images\\SetStruttureMiniN.png",
                    HeightRequest = 20,
                    WidthRequest = 20,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };

                var nameLabel = new Label();
                // The binding resolves against each item's BindingContext, so items need a Name
                // property for text to appear.
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                object style = null;
                // The page's resources are checked first, then the application's. If neither has
                // the key, the label keeps its default style.
                if ((Resources != null && Resources.TryGetValue("TextStyleLight", out style))
                    || (Application.Current != null && Application.Current.Resources.TryGetValue("TextStyleLight", out style)))
                {
                    nameLabel.Style = (Style)style;
                }
                // These are set after Style, so they override any matching setters in the
                // looked-up style.
                nameLabel.FontSize = 15;
                nameLabel.VerticalOptions = LayoutOptions.Center;
                nameLabel.HorizontalOptions = LayoutOptions.Start;

                var footer = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 0, 10, 0)
                };
                // The footer goes in row 1, and the preview border stays in row 0 by default.
                Grid.SetRow(footer, 1);
                footer.Children.Add(setIcon);
                footer.Children.Add(nameLabel);

                var cardGrid = new Grid();
                // The star weights 80 and 20 split the card's height 4:1. For example, 150 units
                // gives 120 and 30.
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
                cardGrid.Children.Add(previewBorder);
                cardGrid.Children.Add(footer);

                var cardBorder = new SfBorder
                {
                    CornerRadius = new Thickness(10),
                    BorderColor = Color.LightGray,
                    BackgroundColor = Color.LightGray,
                    Content = cardGrid
                };

                var layout = new AutoresizeLayout
                {
                    Margin = new Thickness(30)
                };
                layout.SetValue(AutoresizeLayout.EntityPreviewProperty, true);
                // The card is passed through ContentTemplateProperty instead of being added as a
                // child.
                layout.SetValue(AutoresizeLayout.ContentTemplateProperty, cardBorder);
                return layout;
            });
        }
    }
}
