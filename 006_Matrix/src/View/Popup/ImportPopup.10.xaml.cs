using Matrix.Helpers.Utils;
using Matrix.Service;
using Matrix.Services;
using Matrix.Service.Interactions;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models.Custom;
using Matrix.Shared.Helpers.Extensions;
using Matrix.Shared.Models;
using Matrix.Shared.Resources;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.CollectionView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Helpers;
using Matrix.Service.Scripting;
using Matrix.Shared;
using Matrix.Shared.Helpers;
using Xamarin.Essentials;
using static Matrix.Helpers.Utils.EventUtils;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportPopup : PopupPage, IView
    {
        /// <summary>
        /// Builds the item template for the importable grid list; the factory runs once per
        /// realized item, so every card gets its own view tree.
        /// </summary>
        private DataTemplate CreateGridPreviewTemplate()
        {
            return new DataTemplate(() =>
            {
                var previewImage = new Image
                {
                    Source = "Images\\AnteprimaGriglia.png",
                    Aspect = Aspect.AspectFill
                };

                var previewGrid = new Grid();
                previewGrid.Children.Add(previewImage);

                var previewBorder = new SfBorder
                {
                    CornerRadius = new Thickness(10),
                    BorderColor = Color.LightGray,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(10, 10, 10, -6)
                };
                // The white fill is set through the bindable property so the preview area stands
                // out against the light gray card behind it.
                previewBorder.SetValue(SfBorder.BackgroundColorProperty, Color.White);
                previewBorder.Content = previewGrid;

                var gridIcon = new Image
                {
                    Source = "Images\\GrigliaMiniN.png",
                    HeightRequest = 20,
                    WidthRequest = 20,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };

                var nameLabel = new Label();
                // Binds to the item's Name, so each item in the list must expose that property.
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.Style = GetResourceStyle("TextStyleLight");
                nameLabel.FontSize = 15;
                nameLabel.VerticalOptions = LayoutOptions.Center;
                nameLabel.HorizontalOptions = LayoutOptions.Start;

                var footer = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 0, 10, 0)
                };
                // Places the footer in the second row; the preview border stays in row 0 by
                // default.
                Grid.SetRow(footer, 1);
                footer.Children.Add(gridIcon);
                footer.Children.Add(nameLabel);

                var cardGrid = new Grid();
                // Star heights split the card 80/20, so the preview takes four fifths of the
                // height and the footer one fifth, whatever the card's size.
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
                cardGrid.Children.Add(previewBorder);
                cardGrid.Children.Add(footer);

                var cardBorder = new SfBorder
                {
                    CornerRadius = new Thickness(10),
                    BorderColor = Color.LightGray
                };
                cardBorder.SetValue(SfBorder.BackgroundColorProperty, Color.LightGray);
                cardBorder.Content = cardGrid;

                var layout = new AutoresizeLayout();
                layout.SetValue(AutoresizeLayout.EntityPreviewProperty, true);
                layout.Margin = new Thickness(30);
                // The card is handed over as the layout's content template, not as its direct
                // content.
                layout.SetValue(AutoresizeLayout.ContentTemplateProperty, cardBorder);

                return layout;
            });
        }

        /// <summary>
        /// Looks up a style by key, first in this page's resources and then in the application's;
        /// returns null when the key is missing in both or the value is not a Style.
        /// </summary>
        private Style GetResourceStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            var appResources = Xamarin.Forms.Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
