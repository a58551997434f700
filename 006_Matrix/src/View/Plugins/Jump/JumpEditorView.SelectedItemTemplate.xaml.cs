/*
 * Builds in code the data template for the jump editor popup's selected item: a rounded card with
 * a large preview image above a footer holding a small icon and the item's name. Resources come
 * from the page first, then the application. Each card built from the template gets its own name
 * scope, so the named preview image can be found inside that card.
 */
using Matrix.Shared.Interfaces;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpEditorView : PopupPage, IView
    {

        /// <summary>
        /// Returns the page's own entry when the key exists there, so page values override app-wide
        /// ones; otherwise reads the application dictionary, whose indexer throws if the key is
        /// missing there too.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        private DataTemplate CreateSelectedItemTemplate()
        {
            // The factory runs for each card it builds, so no views or name scopes are shared
            // between cards.
            return new DataTemplate(() =>
            {
                var outerBorder = new SfBorder
                {
                    CornerRadius = new Thickness(7d),
                    BorderColor = (Color)FindTemplateResource("CellColor"),
                    BackgroundColor = (Color)FindTemplateResource("CellColor"),
                    Margin = new Thickness(20d)
                };

                var nameScope = new NameScope();
                // Attaching the scope to the card's root lets lookups inside this card resolve the
                // preview image's name without clashing with other cards.
                NameScope.SetNameScope(outerBorder, nameScope);

                var layoutGrid = new Grid();
                // Star heights 80 and 20 split the card's height 80% to the preview and 20% to the
                // footer.
                layoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
                layoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });

                var previewBorder = new SfBorder
                {
                    CornerRadius = new Thickness(7d),
                    BorderColor = (Color)FindTemplateResource("CellColor"),
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(5d, 5d, 5d, -6d)
                };

                var previewGrid = new Grid();

                var selectedItemCellPreviewImage = new Image
                {
                    Source = ImageSource.FromFile("DinoTest128.png"),
                    StyleId = "SelectedItemCellPreviewImage"
                };
                ((INameScope)nameScope).RegisterName("SelectedItemCellPreviewImage", selectedItemCellPreviewImage);

                var previewImage = new Image
                {
                    Aspect = Aspect.AspectFill
                };
                // The background image copies the named image's Source, so setting that one image
                // updates both views.
                previewImage.SetBinding(Image.SourceProperty, new Binding("Source", source: selectedItemCellPreviewImage));

                previewGrid.Children.Add(previewImage);
                // Added after the fill copy, so it draws on top of it.
                previewGrid.Children.Add(selectedItemCellPreviewImage);
                previewBorder.Content = previewGrid;
                layoutGrid.Children.Add(previewBorder);

                var footer = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10d, 0d, 10d, 0d)
                };
                // Row 1 is the 20-star footer row.
                Grid.SetRow(footer, 1);

                footer.Children.Add(new Image
                {
                    Source = ImageSource.FromFile("ContainerMini.png"),
                    HeightRequest = 20d,
                    WidthRequest = 20d,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                });

                var nameLabel = new Label
                {
                    Style = (Style)FindTemplateResource("TextStyleDark"),
                    FontSize = 15d,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                // With no source set, the path resolves against the card's BindingContext.
                nameLabel.SetBinding(Label.TextProperty, new Binding("Current.Name"));
                footer.Children.Add(nameLabel);

                layoutGrid.Children.Add(footer);
                outerBorder.Content = layoutGrid;
                return outerBorder;
            });
        }
    }
}
