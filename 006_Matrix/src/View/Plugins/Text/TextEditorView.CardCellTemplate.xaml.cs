/*
 * Builds in code a card-shaped list cell with a rounded preview area over a footer that holds an
 * icon and the item's name. The preview stacks two images that always share one source, an
 * aspect-filled one behind the named foreground image. Each cell gets its own name scope so that
 * foreground image can be found by name inside that cell. Styles are looked up in the page's
 * resources first and then in the application's.
 */
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Text;


public partial class TextEditorView : Rg.Plugins.Popup.Pages.PopupPage, Matrix.Shared.Interfaces.IView
{
    private object CreateCardCellTemplate()
    {
        var cardPreviewImage = new Image
        {
            StyleId = "CardPreviewImage",
            Source = ImageSource.FromFile("DinoTest128.png")
        };

        // The binding copies the foreground image's Source, so changing that one image updates
        // both layers.
        var previewImage = new Image { Aspect = Aspect.AspectFill };
        previewImage.SetBinding(Image.SourceProperty, new Binding("Source", source: cardPreviewImage));

        var previewGrid = new Grid();
        previewGrid.Children.Add(previewImage);
        // Later children draw on top, so the foreground image sits over the filled background.
        previewGrid.Children.Add(cardPreviewImage);

        var previewBorder = new SfBorder
        {
            CornerRadius = new Thickness(7d),
            BorderColor = Color.LightGray,
            BackgroundColor = Color.White,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Margin = new Thickness(5d, 5d, 5d, -6d),
            Content = previewGrid
        };

        var cellIcon = new Image
        {
            Source = ImageSource.FromFile("CellaMiniN.png"),
            HeightRequest = 20d,
            WidthRequest = 20d,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start
        };

        var nameLabel = new Label
        {
            Style = FindCardStyle("TextStyleLight"),
            FontSize = 15d,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start
        };
        // This has no explicit source, so it resolves Name against the cell's BindingContext, the
        // bound list item.
        nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

        var footer = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Margin = new Thickness(10d, 0d, 10d, 0d)
        };
        footer.Children.Add(cellIcon);
        footer.Children.Add(nameLabel);
        // The footer goes in the second row, while the preview border stays in row 0 by default.
        Grid.SetRow(footer, 1);

        var cardGrid = new Grid();
        // The star weights split the height 80:20, so a 150-unit card gives 120 to the preview and
        // 30 to the footer.
        cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80d, GridUnitType.Star) });
        cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20d, GridUnitType.Star) });
        cardGrid.Children.Add(previewBorder);
        cardGrid.Children.Add(footer);

        var cardBorder = new SfBorder
        {
            CornerRadius = new Thickness(7d),
            BorderColor = Color.LightGray,
            BackgroundColor = Color.LightGray,
            Margin = new Thickness(10d),
            Content = cardGrid
        };

        var cell = new ViewCell { View = cardBorder };
        NameScopeRegister(cell, cardPreviewImage);
        return cell;
    }

    private static void NameScopeRegister(ViewCell cell, Image cardPreviewImage)
    {
        // Each cell gets a fresh scope, so repeated cells never clash on the same registered name.
        var scope = new Xamarin.Forms.Internals.NameScope();
        Xamarin.Forms.Internals.NameScope.SetNameScope(cell, scope);
        ((Xamarin.Forms.Internals.INameScope)scope).RegisterName("CardPreviewImage", cardPreviewImage);
    }

    private Style FindCardStyle(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
        {
            return (Style)value;
        }

        // Falls back to application resources, where a key found in neither dictionary throws
        // instead of returning null.
        return (Style)Application.Current.Resources[key];
    }
}
