/*
 * Builds, in code, the data template for each structure item in the StructureSetsView list. The
 * template factory creates a separate view tree per item. Its bindings read Name and PreviewImage
 * from that item's binding context, and a trigger reads IsMouseOver from the ReactiveLayout. The
 * tree nests a preview image and caption in a grid, then a ReactiveLayout, then two
 * AutoresizeLayouts, then a padded ContentView. Styles, colors and the converter are looked up by
 * key through FindStaticResource and cast to their expected types.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.View.Controls;
using Windows.System;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.GridCommon.ScrollAxis;
using Matrix.Helpers;
using System.ComponentModel;

using Matrix.ViewModels;
namespace Matrix.View.Editor
{
    public partial class StructureSetsView : DisposableContent
    {

        private DataTemplate CreateStructureListItemTemplate()
        {
            // Passing the method group makes the DataTemplate call CreateStructureListItem for
            // every item it creates, so no view instance is shared between items.
            return new DataTemplate(CreateStructureListItem);
        }

        private object CreateStructureListItem()
        {
            var previewImage = new Image
            {
                Margin = new Thickness(10),
                Aspect = Aspect.AspectFill
            };
            // PreviewImage passes through the DynamicImagePathConverter resource before it reaches
            // Source.
            previewImage.SetBinding(Image.SourceProperty, new Binding("PreviewImage", converter: (IValueConverter)FindStaticResource("DynamicImagePathConverter")));

            var previewFrame = new ThicknedFrame
            {
                CornerRadius = 6f,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // A zero border and transparent colors mean the frame draws no outline or fill of its
            // own around the preview image.
            previewFrame.SetValue(ThicknedFrame.BorderWidthProperty, new Thickness(0));
            previewFrame.SetValue(ThicknedFrame.BorderColorProperty, Color.Transparent);
            previewFrame.SetValue(ThicknedFrame.BackgroundColorProperty, Color.Transparent);
            previewFrame.SetValue(ThicknedFrame.ContentTemplateProperty, previewImage);

            var nameLabel = new Label
            {
                Style = (Style)FindStaticResource("TextStyleLight"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Long names are cut at the end by the tail truncation set above, so the caption keeps
            // to one row.
            nameLabel.SetBinding(Label.TextProperty, "Name");

            var captionLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // The caption goes in the Auto-height second row. The preview frame sets no row, so it
            // stays in row 0, which is star-sized and takes the remaining height.
            Grid.SetRow(captionLayout, 1);
            captionLayout.Children.Add(new Image
            {
                Source = "Images\\StructureMiniN.png",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            });
            captionLayout.Children.Add(nameLabel);

            var contentGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            contentGrid.Children.Add(previewFrame);
            contentGrid.Children.Add(captionLayout);

            var structureListItem = new ReactiveLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                MouseOverBorderColor = (Color)FindStaticResource("SelectionColor"),
                MouseOverFillingColor = (Color)FindStaticResource("SelectionColor")
            };
            // This layout does not take taps itself. The hover state it exposes as IsMouseOver
            // still drives the trigger below.
            structureListItem.SetValue(ReactiveLayout.EnableTapProperty, false);
            structureListItem.SetValue(ReactiveLayout.BorderWidthProperty, new Thickness(10));
            structureListItem.SetValue(ReactiveLayout.BorderRadiusProperty, 9f);
            structureListItem.SetValue(ReactiveLayout.BorderColorProperty, Color.LightGray);
            structureListItem.SetValue(ReactiveLayout.FillingColorProperty, Color.LightGray);
            structureListItem.SetValue(ReactiveLayout.CustomContentProperty, contentGrid);

            // The ReactiveLayout is wrapped twice: first with the entity-preview flag, then with a
            // 20-radius shadow.
            var previewLayout = new AutoresizeLayout();
            previewLayout.SetValue(AutoresizeLayout.EntityPreviewProperty, true);
            previewLayout.SetValue(AutoresizeLayout.ContentTemplateProperty, structureListItem);

            var shadowLayout = new AutoresizeLayout();
            shadowLayout.SetValue(AutoresizeLayout.ShadowBorderRadiusProperty, 20f);
            shadowLayout.SetValue(AutoresizeLayout.ContentTemplateProperty, previewLayout);

            var itemView = new ContentView
            {
                Padding = new Thickness(50),
                Content = shadowLayout
            };

            // The trigger is bound by source to the ReactiveLayout, not to the item's binding
            // context, so it follows the pointer over that inner layout.
            var mouseOverTrigger = new DataTrigger(typeof(ContentView))
            {
                Binding = new Binding("IsMouseOver", source: structureListItem),
                Value = "True"
            };
            // Cutting the padding from 50 to 37.5 widens the content by 12.5 on each side, 25 per
            // axis. That enlarges the item on hover inside the same outer bounds.
            mouseOverTrigger.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(37.5) });
            itemView.Triggers.Add(mouseOverTrigger);

            return itemView;
        }
    }
}
