/*
 * Builds the item template for the import popup's structure preview. Each item is an
 * AutoresizeLayout with its entity-preview flag set, holding a rounded gray border around a
 * two-row grid. The top row holds a white-bordered image, and the footer row holds an icon and a
 * label bound to the item's Name. FindStyle supplies the label's style, looking in the page's
 * resources first and then in the application's.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using Matrix.Shared.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Border;

namespace Matrix.View.Popup
{
    public partial class ImportPopup : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        private DataTemplate CreateStructurePreviewTemplate()
        {
            // The factory runs each time the template is instantiated, so every item gets its own
            // controls, and the Name binding resolves against that item's binding context.
            return new DataTemplate(() =>
            {
                var layout = new AutoresizeLayout();
                layout.SetValue(AutoresizeLayout.EntityPreviewProperty, true);
                layout.Margin = new Thickness(30);

                var outerBorder = new SfBorder
                {
                    CornerRadius = new Thickness(10),
                    BorderColor = Color.LightGray,
                    BackgroundColor = Color.LightGray
                };

                var grid = new Grid();
                // The star weights 80 and 20 split the grid's height 4:1, so a 200-unit grid gives
                // 160 to the preview and 40 to the footer.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });

                // The -6 bottom margin makes this border reach 6 units below its row, overlapping
                // the top of the footer row.
                var previewBorder = new SfBorder
                {
                    CornerRadius = new Thickness(10),
                    BorderColor = Color.LightGray,
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(10, 10, 10, -6)
                };

                var previewGrid = new Grid();
                previewGrid.Children.Add(new Image
                {
                    Source = "Images\\AnteprimaStruttura.png",
                    Aspect = Aspect.AspectFill
                });
                previewBorder.Content = previewGrid;
                grid.Children.Add(previewBorder);

                var footer = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 0, 10, 0)
                };
                // The preview border has no row set, so it stays in row 0, and the footer goes in
                // row 1.
                Grid.SetRow(footer, 1);

                footer.Children.Add(new Image
                {
                    Source = "Images\\StrutturaMiniN.png",
                    HeightRequest = 20,
                    WidthRequest = 20,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                });

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, "Name");
                // FindStyle can return null, which leaves the label unstyled, and the explicit
                // values set below take precedence over any setters the style has.
                nameLabel.Style = FindStyle("TextStyleLight");
                nameLabel.FontSize = 15;
                nameLabel.VerticalOptions = LayoutOptions.Center;
                nameLabel.HorizontalOptions = LayoutOptions.Start;
                footer.Children.Add(nameLabel);

                grid.Children.Add(footer);
                outerBorder.Content = grid;
                // The bordered content is passed through ContentTemplateProperty rather than added
                // as a child, and the layout is the template's root.
                layout.SetValue(AutoresizeLayout.ContentTemplateProperty, outerBorder);
                return layout;
            });
        }

        private Style FindStyle(string key)
        {
            // If the page has the key but its value is not a Style, "as" yields null and the
            // search stops without checking application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
