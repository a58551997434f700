/*
 * Builds the card shown for each structure in the jump editor popup: a rounded preview image area
 * on top, and a row with a small icon and a name label below. The property returns a new
 * DataTemplate on every read. Each time the template is applied, CreateStructurePreview builds a
 * fresh view tree, and the label picks up its style from resources at that moment.
 */
using Matrix.Shared.Interfaces;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpEditorView : PopupPage, IView
    {
        /// <summary>
        /// Modello che mostra l'anteprima della struttura con il suo nome.
        /// </summary>
        private DataTemplate StructurePreviewTemplate => new DataTemplate(CreateStructurePreview);

        /// <summary>
        /// Crea il riquadro dell'anteprima: l'immagine della struttura in alto,
        /// l'icona e il nome in basso.
        /// </summary>
        /// <returns>Il riquadro completo</returns>
        private object CreateStructurePreview()
        {
            var structurePreviewImage = new Image
            {
                Source = ImageSource.FromFile("DinoTestStruttura.png")
            };

            // This copy takes the front image's Source through a binding and uses AspectFill, so
            // it fills the area that the front image (default AspectFit) may leave empty.
            var boundPreviewImage = new Image
            {
                Aspect = Aspect.AspectFill
            };
            boundPreviewImage.SetBinding(Image.SourceProperty, new Binding("Source", source: structurePreviewImage));

            var previewGrid = new Grid();
            previewGrid.Children.Add(boundPreviewImage);
            // Later Grid children draw on top, so the fitted image must be added after the filled
            // copy to stay in front.
            previewGrid.Children.Add(structurePreviewImage);

            var previewBorder = new SfBorder
            {
                CornerRadius = new Thickness(7),
                BorderColor = Color.LightGray,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 5, 5, -6),
                Content = previewGrid
            };

            var miniStructureImage = new Image
            {
                Source = ImageSource.FromFile("StrutturaMiniN.png"),
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            var nameLabel = new Label
            {
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            // The binding has no explicit source, so it resolves against each item's
            // BindingContext, which must expose Name.
            nameLabel.SetBinding(Label.TextProperty, "Name");

            // Stile cercato prima nella pagina e poi nell'applicazione.
            if ((Resources != null && Resources.TryGetValue("TextStyleLight", out var style))
                || (Application.Current != null && Application.Current.Resources.TryGetValue("TextStyleLight", out style)))
            {
                // If neither the page nor the application defines the key, the label keeps its
                // default style. A resource that is not a Style becomes null here.
                nameLabel.Style = style as Style;
            }

            var nameStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 0)
            };
            // The name row goes in row 1. The preview border is never given a row, so it stays in
            // row 0.
            Grid.SetRow(nameStack, 1);
            nameStack.Children.Add(miniStructureImage);
            nameStack.Children.Add(nameLabel);

            var contentGrid = new Grid();
            // The star heights split the card 4:1. For example, 100 units of height give 80 to the
            // preview and 20 to the name row.
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
            contentGrid.Children.Add(previewBorder);
            contentGrid.Children.Add(nameStack);

            return new SfBorder
            {
                CornerRadius = new Thickness(7),
                BorderColor = Color.LightGray,
                BackgroundColor = Color.LightGray,
                Margin = new Thickness(20),
                Content = contentGrid
            };
        }
    }
}
