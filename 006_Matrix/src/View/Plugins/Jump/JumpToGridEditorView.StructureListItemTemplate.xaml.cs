/*
 * Builds the item template for the structure list in the jump popup: each item is a bordered frame
 * whose grid puts a preview image over a name row. The preview cell layers the bound image, a
 * black shadow and a centered next button. The name row shows a small grid icon and the item's
 * Name. Most values come from application resources looked up while each item is built, and the
 * finished frame is wrapped in an AutoresizeLayout.
 */
using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpToGridEditorView : PopupPage, IView
    {
        /// <summary>
        /// The property body creates a new DataTemplate on every read, and its lambda runs once for
        /// each item the list creates.
        /// </summary>
        private DataTemplate StructureListItemTemplate => new DataTemplate(() =>
        {
            // Root component
            ThicknedFrame root = new ThicknedFrame();
            root.StyleId = "StructureListItem";
            root.BorderColor = (Color)Application.Current.Resources["SecondaryColorLightTheme"];
            // Thickness is left, top, right, bottom, so the root gets no bottom border.
            root.BorderWidth = new Thickness(5, 5, 5, 0);
            root.CornerRadius = 6;

            // Content details
            Grid contentGrid = new Grid();
            contentGrid.RowSpacing = 0;
            // Star weights 80 and 20 split the height 4:1, and RowSpacing 0 keeps the split exact:
            // a 100-unit item gives 80 to the image and 20 to the name.
            contentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(80, GridUnitType.Star) });
            contentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Star) });

            // Immagine di preview.
            Grid imageContainer = new Grid();
            {
                // Focus frame.
                Frame imageFrame = new Frame();
                imageFrame.CornerRadius = 3;
                // The source is root, so this frame's border follows any later change to the
                // root's BorderColor.
                imageFrame.SetBinding(Frame.BorderColorProperty, new Binding { Source = root, Path = "BorderColor" });
                imageFrame.BackgroundColor = Color.White;
                imageFrame.VerticalOptions = LayoutOptions.FillAndExpand;
                imageFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
                imageFrame.Padding = new Thickness(0);

                // Preview image.
                Image imageImage = new Image();
                imageImage.Aspect = Aspect.AspectFill;
                // With no Source set, the path resolves against the item's binding context, and
                // PreviewImage goes through the converter before it reaches the image.
                imageImage.SetBinding(Image.SourceProperty, new Binding { Converter = (IValueConverter)Application.Current.Resources["DynamicImagePathConverter"], Path = "PreviewImage" });

                // This grid has no row or column definitions, so its children share one cell and
                // are stacked in the order added: image, then shadow, then button on top.
                imageContainer.Children.Add(imageImage);

                // Background shadow
                BoxView shadow = new BoxView();
                shadow.Color = Color.Black;
                // The cast fails if the resource is missing or is not a double.
                shadow.Opacity = (double)Application.Current.Resources["EntityPreviewBackgroundShadow"];

                imageContainer.Children.Add(shadow);

                // Next button.
                ReactiveLayout nextButton = new ReactiveLayout();
                nextButton.StyleId = "EmbeddedNextButton";
                nextButton.Image = new ImageSourceConverter().ConvertFromInvariantString("Images\\FrecciaDestra.png") as ImageSource;
                nextButton.Style = (Style)Application.Current.Resources["ReactiveRoundButton"];
                nextButton.VerticalOptions = LayoutOptions.Center;
                nextButton.HorizontalOptions = LayoutOptions.Center;

                // The source is DesappearingStructuresList rather than the item, so every item's
                // button invokes that same command.
                nextButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding
                {
                    Source = DesappearingStructuresList,
                    Path = "SwitchVisibilityCommand",
                });

                imageContainer.Children.Add(nextButton);

                imageFrame.Content = imageContainer;

                // Add to ui.
                contentGrid.Children.Add(imageFrame);
            }

            // Content name
            StackLayout nameGrid = new StackLayout();
            {
                nameGrid.Orientation = StackOrientation.Horizontal;
                nameGrid.Margin = new Thickness(5);
                // Row 1 places the name under the preview; the image frame stays in the default
                // row 0.
                nameGrid.SetValue(Grid.RowProperty, 1);

                Image gridMiniImage = new Image();
                gridMiniImage.Source = new ImageSourceConverter().ConvertFromInvariantString("Images\\GridMini.png") as ImageSource;
                gridMiniImage.HeightRequest = 20;
                gridMiniImage.WidthRequest = 20;
                gridMiniImage.VerticalOptions = LayoutOptions.Center;
                gridMiniImage.HorizontalOptions = LayoutOptions.Start;

                nameGrid.Children.Add(gridMiniImage);

                Label gridNameLabel = new Label();
                gridNameLabel.SetBinding(Label.TextProperty, new Binding { Path = "Name" });
                gridNameLabel.Style = (Style)Application.Current.Resources["TextStyleDark"];
                gridNameLabel.FontSize = 15.0f;
                gridNameLabel.VerticalOptions = LayoutOptions.Center;
                gridNameLabel.HorizontalOptions = LayoutOptions.Start;

                nameGrid.Children.Add(gridNameLabel);

                // Add to ui.
                contentGrid.Children.Add(nameGrid);
            }

            // Finalize content details
            root.Content = contentGrid;

            // The built frame becomes the ContentTemplate of the layout the template returns, with
            // EntityPreview set.
            return new AutoresizeLayout
            {
                EntityPreview = true,
                ContentTemplate = root
            };
        });
    }
}
