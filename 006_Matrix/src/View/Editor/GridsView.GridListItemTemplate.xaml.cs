/*
 * Builds the tile template for each grid in the list: a stack with a starting-grid marker, or a
 * transparent placeholder in its place, above a bordered ReactiveLayout wrapped in an
 * AutoresizeLayout that shows the grid's preview image with a name caption. Hover state on the
 * ReactiveLayout drives DataTriggers that widen the tile and make its caption opaque. Resources
 * come from GetResource, which tries the page's dictionary before the application's.
 */
using Matrix.Helpers;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    /// <summary>
    /// Page listing grids being written by the user
    /// </summary>
    public partial class GridsView : DisposableContent
    {
        /// <summary>
        /// Builds the tile shown for each grid in the list.
        /// </summary>
        private DataTemplate CreateGridListItemTemplate()
        {
            // The factory runs once for each realized item, so every tile gets its own elements.
            // Bindings with no explicit source resolve against the item's inherited
            // BindingContext.
            return new DataTemplate(() =>
            {
                var root = new StackLayout
                {
                    Margin = new Thickness(75),
                    Spacing = 10
                };

                // Created early because the triggers below bind to it as their source. Its
                // remaining properties are set further down.
                var gridListItem = new ReactiveLayout
                {
                    StyleId = "GridListItem"
                };

                // While the pointer is over the item, the outer margin drops from 75 to 67.5. This
                // gives the tile 7.5 more units on every side, so it appears to grow on hover.
                root.Triggers.Add(new DataTrigger(typeof(StackLayout))
                {
                    Binding = new Binding("IsMouseOver", source: gridListItem),
                    Value = "True",
                    Setters =
                    {
                        new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(67.5) }
                    }
                });

                var startingGridIcon = new Image
                {
                    Source = ImageSource.FromFile("Images\\HomeMiniN.png"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start
                };
                startingGridIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsStartingGrid"));
                root.Children.Add(startingGridIcon);

                // Shown whenever the grid is not the starting grid. At opacity 0 it still takes up
                // the marker's slot, so every tile keeps its content at the same vertical offset.
                var placeholderIcon = new Image
                {
                    Source = ImageSource.FromFile("Images\\HomeMini.png"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    Opacity = 0
                };
                // With the inverting converter, only one of the two icons is visible for any given
                // value of IsStartingGrid.
                placeholderIcon.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("IsStartingGrid", converter: (IValueConverter)GetResource("InverseBooleanConverter")));
                root.Children.Add(placeholderIcon);

                var autoresizeLayout = new AutoresizeLayout();

                // Tapping is turned off. The item draws a 4-unit light gray border with radius 9,
                // and the border switches to the SelectionColor resource on hover.
                gridListItem.SetValue(ReactiveLayout.EnableTapProperty, false);
                gridListItem.VerticalOptions = LayoutOptions.FillAndExpand;
                gridListItem.SetValue(ReactiveLayout.BorderWidthProperty, new Thickness(4));
                gridListItem.SetValue(ReactiveLayout.BorderRadiusProperty, 9f);
                gridListItem.SetValue(ReactiveLayout.BorderColorProperty, Color.LightGray);
                gridListItem.MouseOverBorderColor = (Color)GetResource("SelectionColor");
                gridListItem.BackgroundColor = Color.White;

                var contentGrid = new Grid();

                var previewImage = new Image
                {
                    Margin = new Thickness(10),
                    Aspect = Aspect.AspectFill
                };
                // PreviewImage goes through the DynamicImagePathConverter resource before it
                // becomes the image source.
                previewImage.SetBinding(Image.SourceProperty,
                    new Binding("PreviewImage", converter: (IValueConverter)GetResource("DynamicImagePathConverter")));
                contentGrid.Children.Add(previewImage);

                var captionFrame = new Frame
                {
                    CornerRadius = 6f,
                    Padding = new Thickness(0),
                    Margin = new Thickness(10),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End
                };

                var captionGrid = new Grid();

                var captionBackground = new BoxView
                {
                    Opacity = 0.8
                };
                // The caption background follows the item's CurrentBorderColor, so it changes
                // color with the border on hover. Its opacity also rises from 0.8 to 1 while the
                // pointer is over the item.
                captionBackground.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("CurrentBorderColor", source: gridListItem));
                captionBackground.Triggers.Add(new DataTrigger(typeof(BoxView))
                {
                    Binding = new Binding("IsMouseOver", source: gridListItem),
                    Value = "True",
                    Setters =
                    {
                        new Setter { Property = VisualElement.OpacityProperty, Value = 1d }
                    }
                });
                captionGrid.Children.Add(captionBackground);

                var header = new HeaderLayout();
                header.SetValue(HeaderLayout.ImageSourceProperty, "Images\\GridMiniN.png");
                header.SetValue(HeaderLayout.SpacingProperty, 5d);
                header.Margin = new Thickness(5);
                header.SetBinding(HeaderLayout.TitleProperty, new Binding("Name"));
                header.TitleStyle = (Style)GetResource("TextStyleLight");
                // Long names are cut off at the end rather than wrapped, which keeps the caption
                // to a single line.
                header.SetValue(HeaderLayout.TitleLineBreakModeProperty, LineBreakMode.TailTruncation);
                header.SetValue(HeaderLayout.TitleFontSizeProperty, 19d);
                captionGrid.Children.Add(header);

                captionFrame.Content = captionGrid;
                contentGrid.Children.Add(captionFrame);

                gridListItem.SetValue(ReactiveLayout.CustomContentProperty, contentGrid);
                // The item instance itself is handed to the AutoresizeLayout through its
                // ContentTemplate property.
                autoresizeLayout.SetValue(AutoresizeLayout.ContentTemplateProperty, gridListItem);
                root.Children.Add(autoresizeLayout);

                return root;
            });
        }

        /// <summary>
        /// Looks up the page's own Resources first and returns a hit from there. Otherwise it reads
        /// the key from Application.Current.Resources, so page-level entries override
        /// application-level ones.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
