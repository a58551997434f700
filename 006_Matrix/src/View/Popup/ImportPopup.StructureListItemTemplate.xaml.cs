/*
 * Builds, in code, the visual tree for one structure entry in the import popup's list and returns
 * its outer layout as the template content. An outer AutoresizeLayout holds a ReactiveLayout,
 * whose custom content is a two-row grid: a framed preview image above and an icon with the bound
 * name below. Hover state flows outward from the inner layout, narrowing the outer margin and
 * switching the border and fill colours. The resource keys SelectionColor,
 * GetProfileImageConverter and TextStyleLight must exist in application resources, or the lookups
 * and casts throw.
 */
using Matrix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.UI.Views;
using Matrix.View.Controls;
using ExtendedControls;
using Matrix.Shared.Interfaces;

namespace Matrix.View.Popup
{
    public partial class ImportPopup : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        private sealed class StructureListItemTemplate
        {
            internal object LoadDataTemplate()
            {
                // Looked up once and reused for the colour, converter and style lookups below.
                var resources = Application.Current.Resources;

                var container = new AutoresizeLayout();
                container.SetValue(AutoresizeLayout.EntityPreviewProperty, true);
                container.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(75));

                var structureListItem = new ReactiveLayout();
                structureListItem.StyleId = "StructureListItem";

                // The trigger reads IsMouseOver on the inner item but sets the outer container's
                // margin, so hovering cuts the margin from 75 to 67.5 and the item grows 7.5 units
                // on every side.
                var hoverTrigger = new DataTrigger(typeof(AutoresizeLayout))
                {
                    Binding = new Binding("IsMouseOver", source: structureListItem),
                    Value = "True"
                };
                hoverTrigger.Setters.Add(new Setter
                {
                    Property = Xamarin.Forms.View.MarginProperty,
                    Value = new Thickness(67.5)
                });
                container.Triggers.Add(hoverTrigger);

                structureListItem.SetValue(ReactiveLayout.EnableTapProperty, false);
                structureListItem.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                // The bottom width is 0, so the border frames the top and sides only.
                structureListItem.SetValue(ReactiveLayout.BorderWidthProperty, new Thickness(10, 10, 10, 0));
                structureListItem.SetValue(ReactiveLayout.BorderRadiusProperty, 10f);
                structureListItem.SetValue(ReactiveLayout.BorderColorProperty, Color.LightGray);
                structureListItem.MouseOverBorderColor = (Color)resources["SelectionColor"];
                structureListItem.SetValue(ReactiveLayout.FillingColorProperty, Color.LightGray);
                structureListItem.MouseOverFillingColor = (Color)resources["SelectionColor"];

                var grid = new Grid { RowSpacing = 0 };
                // Star rows split the height 80:20, so a 200-unit grid gives 160 to the preview
                // and 40 to the name row.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });

                var previewFrame = new Frame
                {
                    Padding = new Thickness(0),
                    CornerRadius = 10f,
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Binding to the inner item's CurrentBorderColor makes the preview frame's outline
                // follow the item's border colour, hover included.
                previewFrame.SetBinding(Frame.BorderColorProperty, new Binding("CurrentBorderColor", source: structureListItem));

                var previewImage = new Image { Aspect = Aspect.AspectFit };
                // The "." path hands the whole binding context to the converter, which produces
                // the image source.
                previewImage.SetBinding(Image.SourceProperty, new Binding(".", converter: (IValueConverter)resources["GetProfileImageConverter"]));
                previewFrame.Content = previewImage;
                grid.Children.Add(previewFrame);

                var nameRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 0, 5, 0)
                };
                // The preview frame sets no row and stays in row 0; this puts the name row in the
                // smaller second row.
                Grid.SetRow(nameRow, 1);

                var structureIcon = new Image
                {
                    Source = "Images\\StructureMiniN.png",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                nameRow.Children.Add(structureIcon);

                var nameLabel = new Label
                {
                    Style = (Style)resources["TextStyleLight"],
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 0, 5, 0)
                };
                // Binds to the Name property of the item's binding context.
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameRow.Children.Add(nameLabel);
                grid.Children.Add(nameRow);

                // The grid becomes the inner item's content, and that item becomes the outer
                // container's content.
                structureListItem.SetValue(ReactiveLayout.CustomContentProperty, grid);
                container.SetValue(AutoresizeLayout.ContentTemplateProperty, structureListItem);
                return container;
            }
        }
    }
}
