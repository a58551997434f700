using Matrix.Shared.Interfaces;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Text
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextEditorView : PopupPage, IView
    {
        public TextEditorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Looks in the page's own resources first, then falls back to the application's; an
        /// unknown key there throws rather than returning null.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private object CreateCellTemplate()
        {
            var selectedCellPreviewImage = new Image
            {
                StyleId = "SelectedCellPreviewImage"
            };

            var previewImage = new Image
            {
                Aspect = Aspect.AspectFill
            };
            // Binds to the Source of the hidden-named image, so the background fill copy always
            // shows whatever is assigned to selectedCellPreviewImage, including the assignment
            // just below.
            previewImage.SetBinding(Image.SourceProperty, new Binding("Source", source: selectedCellPreviewImage));

            selectedCellPreviewImage.Source = "DinoTest128.png";

            var imageGrid = new Grid();
            imageGrid.Children.Add(previewImage);
            // Order sets z-order: the AspectFill copy sits behind and the named image is drawn on
            // top of it.
            imageGrid.Children.Add(selectedCellPreviewImage);

            var imageBorder = new SfBorder
            {
                CornerRadius = new Thickness(7),
                BorderColor = (Color)FindResource("CellColor"),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 5, 5, -6),
                Content = imageGrid
            };

            var containerIcon = new Image
            {
                Source = "ContainerMini.png",
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            var nameLabel = new Label
            {
                Style = (Style)FindResource("TextStyleDark"),
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");

            var footer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 0)
            };
            // Row 1 is the footer row; imageBorder keeps the default row 0.
            Grid.SetRow(footer, 1);
            footer.Children.Add(containerIcon);
            footer.Children.Add(nameLabel);

            var layoutGrid = new Grid();
            // Star sizes split the cell height 80:20 between image and footer, e.g. a 150-unit
            // cell gives 120 and 30.
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
            layoutGrid.Children.Add(imageBorder);
            layoutGrid.Children.Add(footer);

            // Border and background share CellColor, so the outer card reads as one solid coloured
            // block around the white frame.
            return new SfBorder
            {
                CornerRadius = new Thickness(7),
                BorderColor = (Color)FindResource("CellColor"),
                BackgroundColor = (Color)FindResource("CellColor"),
                Margin = new Thickness(20),
                Content = layoutGrid
            };
        }
    }
}
