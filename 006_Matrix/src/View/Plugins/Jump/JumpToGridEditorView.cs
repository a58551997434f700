/*
 * A popup page takes the jump view model as its binding context and builds each row of its list in
 * code instead of XAML. Each row is a ReactiveLayout that switches its border and fill to the
 * page's selection color on mouse-over. Inside it, a two-row grid holds a framed preview image
 * above a footer with an icon and the item name. The preview frame's border color follows the
 * layout's, so the highlight reaches the frame too. The whole row is wrapped in an
 * AutoresizeLayout.
 */
using Matrix.Helpers;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpToGridEditorView : PopupPage, Shared.Interfaces.IView
    {
        public JumpToGridEditorView(Shared.ViewModels.JumpToNextEditorViewModel viewModel)
        {
            BindingContext = viewModel;
            InitializeComponent();
            // listView is a XAML-named field that InitializeComponent assigns, so the template can
            // only be set after that call.
            listView.ItemTemplate = new DataTemplate(CreateItemView);
        }

        /// <summary>
        /// DataTemplate calls this factory for each row it creates, so every row gets its own
        /// control tree. The "PreviewImage" and "Name" bindings resolve against that row's item.
        /// </summary>
        private object CreateItemView()
        {
            var structureListItem = new ReactiveLayout()
            {
                StyleId = "StructureListItem",
                EnableTap = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BorderWidth = new Thickness(5, 5, 5, 0),
                BorderRadius = 6,
                BorderColor = Color.LightGray,
                MouseOverBorderColor = (Color)Resources["SelectionColor"],
                FillingColor = Color.LightGray,
                MouseOverFillingColor = (Color)Resources["SelectionColor"],
            };

            var previewImage = new Image()
            {
                Aspect = Aspect.AspectFit
            };
            // If the resource is not an IValueConverter, the `as` cast gives null and the binding
            // runs without a converter.
            previewImage.SetBinding(Image.SourceProperty, new Binding("PreviewImage", BindingMode.Default, Resources["DynamicImagePathConverter"] as IValueConverter));

            var previewFrame = new Frame()
            {
                CornerRadius = 3,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Content = previewImage
            };
            // The binding source is the row layout, not the item, so the frame border takes the
            // layout's current hover-dependent color.
            previewFrame.SetBinding(Frame.BorderColorProperty, new Binding("BorderColor") { Source = structureListItem });

            var nameLabel = new Label()
            {
                Style = (Style) Application.Current.Resources["TextStyleLight"],
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

            var footer = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(5),
                Children =
                {
                    new Image()
                    {
                        Source = new ImageSourceConverter().ConvertFromInvariantString("Images\\GridMiniN.png") as ImageSource,
                        HeightRequest = 20,
                        WidthRequest = 20,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Start
                    },
                    nameLabel
                }
            };
            // The footer goes in row 1, and previewFrame stays in the default row 0.
            Grid.SetRow(footer, 1);

            structureListItem.CustomContent = new Grid()
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition()
                    {
                        // Star weights of 80 and 20 split the height proportionally, so a 100-unit
                        // row gives 80 units to the preview and 20 to the footer.
                        Height = new GridLength(80, GridUnitType.Star)
                    },
                    new RowDefinition()
                    {
                        Height = new GridLength(20, GridUnitType.Star)
                    }
                },
                Children =
                {
                    previewFrame,
                    footer
                }
            };

            return new AutoresizeLayout()
            {
                EntityPreview = true,
                ContentTemplate = structureListItem,
            };
        }
    }
}
