/*
 * Builds, in code, the item template for the editor's cells: a rounded card with a preview picture
 * above and a footer strip below holding a small icon and the item's Name. The factory makes a new
 * tree for each cell and registers the front preview image in a name scope on that card. A second,
 * stretched image binds to that image's Source, so both show the same picture.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Grid = Xamarin.Forms.Grid;
using Style = Xamarin.Forms.Style;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpEditorView : PopupPage, IView
    {

        DataTemplate CreateCellTemplate()
        {
            // Passing the method group means the factory runs once per realised cell, so no view
            // or name scope is shared between cells.
            return new DataTemplate(LoadCellTemplate);
        }

        object LoadCellTemplate()
        {
            var outerBorder = new SfBorder
            {
                CornerRadius = new Thickness(7),
                BorderColor = (Color)FindResource("CellColor"),
                BackgroundColor = (Color)FindResource("CellColor"),
                Margin = new Thickness(20)
            };

            // A scope per card keeps the name SelectedCellPreviewImage unique within each cell,
            // even though every cell registers it.
            var nameScope = new NameScope();
            NameScope.SetNameScope(outerBorder, nameScope);

            var outerGrid = new Grid();
            // Star heights split the card 80:20; for example, a grid 100 units tall gets rows of
            // 80 and 20.
            outerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
            outerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });

            var previewBorder = new SfBorder
            {
                CornerRadius = new Thickness(7),
                BorderColor = (Color)FindResource("CellColor"),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 5, 5, -6)
            };

            var selectedCellPreviewImage = new Image
            {
                Source = ImageSource.FromFile("DinoTest128.png"),
                StyleId = "SelectedCellPreviewImage"
            };
            ((INameScope)nameScope).RegisterName("SelectedCellPreviewImage", selectedCellPreviewImage);

            var previewImage = new Image { Aspect = Aspect.AspectFill };
            // This binds to the named image's Source, not to the data item, so changing that
            // image's Source also updates this fill layer.
            previewImage.SetBinding(Image.SourceProperty, new Binding("Source", source: selectedCellPreviewImage));

            var previewGrid = new Grid();
            // Later Grid children draw on top, so this AspectFill copy stays behind the named
            // image.
            previewGrid.Children.Add(previewImage);
            previewGrid.Children.Add(selectedCellPreviewImage);
            previewBorder.Content = previewGrid;
            outerGrid.Children.Add(previewBorder);

            var footer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 0)
            };
            Grid.SetRow(footer, 1);

            footer.Children.Add(new Image
            {
                Source = ImageSource.FromFile("ContainerMini.png"),
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            });

            var nameLabel = new Label
            {
                Style = (Style)FindResource("TextStyleDark"),
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            // With no source given, this reads Name from the BindingContext the cell inherits.
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            footer.Children.Add(nameLabel);

            outerGrid.Children.Add(footer);
            outerBorder.Content = outerGrid;
            return outerBorder;
        }
    }
}
