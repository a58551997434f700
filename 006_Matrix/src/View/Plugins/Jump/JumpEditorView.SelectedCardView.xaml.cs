/*
 * Builds the selected-card view in code. A rounded card border holds a two-row grid: the top row
 * shows a preview image over an aspect-filled copy of the same image, and the bottom row shows a
 * small icon beside a label bound to `Current.Name`. Both rows are named in a name scope attached
 * to the card border, so they can be found by name later. `GetResource` supplies the card's colors
 * and text style, checking the page's resources before the application's.
 */
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Services;

using Syncfusion.XForms.Border;

using Matrix.Shared.Interfaces;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView
    {

        /// <summary>
        /// No binding context is set here, so the name label binds against whatever context the
        /// returned border inherits once it is placed in the page.
        /// </summary>
        private Xamarin.Forms.View CreateSelectedCardView()
        {
            var cardBorder = new SfBorder
            {
                CornerRadius = new Thickness(7),
                BorderColor = GetResource<Color>("CardColor"),
                BackgroundColor = GetResource<Color>("CardColor"),
                Margin = new Thickness(10)
            };

            var cardGrid = new Grid();
            // With star heights of 80 and 20, the preview row gets 80% of the card's height and
            // the context row gets 20%.
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });

            var previewBorder = new SfBorder
            {
                CornerRadius = new Thickness(7),
                BorderColor = GetResource<Color>("CardColor"),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 5, 5, -6)
            };

            var previewImage = new Image
            {
                StyleId = "SelectedItemCardPreviewImage",
                Source = "DinoTest128.png"
            };

            var backgroundImage = new Image { Aspect = Aspect.AspectFill };
            // The background copies `previewImage.Source` through this binding, so setting a new
            // preview source updates both layers.
            backgroundImage.SetBinding(Image.SourceProperty, new Binding(nameof(Image.Source), source: previewImage));

            var previewGrid = new Grid();
            // Children added later draw on top, so this order keeps the preview image in front of
            // its filled background.
            previewGrid.Children.Add(backgroundImage);
            previewGrid.Children.Add(previewImage);
            previewBorder.Content = previewGrid;
            cardGrid.Children.Add(previewBorder);

            var cardContext = new StackLayout
            {
                StyleId = "SelectedCardContext",
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 0)
            };
            // `previewBorder` has no row set, so it stays in row 0 and this context bar sits below
            // it.
            Grid.SetRow(cardContext, 1);

            cardContext.Children.Add(new Image
            {
                Source = "CellaMini.png",
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            });

            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, "Current.Name");
            nameLabel.Style = GetResource<Style>("TextStyleDark");
            nameLabel.FontSize = 15;
            nameLabel.VerticalOptions = LayoutOptions.Center;
            nameLabel.HorizontalOptions = LayoutOptions.Start;
            cardContext.Children.Add(nameLabel);

            cardGrid.Children.Add(cardContext);
            cardBorder.Content = cardGrid;

            var nameScope = new NameScope();
            // The scope is attached to the root border, so name lookups must start from the
            // returned view.
            NameScope.SetNameScope(cardBorder, nameScope);
            ((INameScope)nameScope).RegisterName("SelectedItemCardPreviewImage", previewImage);
            ((INameScope)nameScope).RegisterName("SelectedCardContext", cardContext);

            return cardBorder;
        }

        private T GetResource<T>(string key)
        {
            // A key in the page's own resources overrides the application-level entry with the
            // same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;

            // The application dictionary's indexer throws if the key is missing, and the cast
            // throws if the stored value is not a `T`.
            return (T)Application.Current.Resources[key];
        }
    }
}
