/*
 * Builds the data template for the import popup's grid previews, where each item is a rounded card
 * with a preview image above a footer showing a small icon and the item's bound Name. The card
 * becomes the content template of an AutoresizeLayout, and the preview image is registered by name
 * in a name scope attached to that layout. Colors and styles come from GetResource, which checks
 * page resources before application resources.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Services;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using MimeKit.Cryptography;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Syncfusion.SfListView.XForms;
using Syncfusion.SfPopupLayout.XForms;
using Syncfusion.XForms.Border;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class ImportPopup : PopupPage, Shared.Interfaces.IView
    {
        private DataTemplate CreateGridPreviewTemplate()
        {
            // The factory runs once for each item the template creates, so each item gets its own
            // controls and its own name scope.
            return new DataTemplate(() =>
            {
                var previewImage = new Image
                {
                    Source = "Images\\AnteprimaSet.png",
                    Aspect = Aspect.AspectFill,
                    StyleId = "SelectedGridPreviewImage"
                };

                var previewBorder = new SfBorder
                {
                    CornerRadius = new Thickness(7),
                    BorderColor = GetResource<Color>("SecondaryColorLightTheme"),
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(10, 10, 10, -6),
                    Content = new Grid
                    {
                        Children = { previewImage }
                    }
                };

                var nameLabel = new Label
                {
                    Style = GetResource<Style>("TextStyleDark"),
                    FontSize = 15,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                // Binds to the Name property of whatever BindingContext the created item receives.
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var footer = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 0, 10, 0),
                    Children =
                    {
                        new Image
                        {
                            Source = "Images\\SetStruttureMini.png",
                            HeightRequest = 20,
                            WidthRequest = 20,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Start
                        },
                        nameLabel
                    }
                };
                // Only the footer needs an explicit row; previewBorder stays in the default row 0.
                Grid.SetRow(footer, 1);

                // Star heights 80 and 20 split the card's height 4 to 1, so a card 200 units tall
                // gives the preview 160 and the footer 40.
                var contentGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(80, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(20, GridUnitType.Star) }
                    },
                    Children = { previewBorder, footer }
                };

                var cardBorder = new SfBorder
                {
                    CornerRadius = new Thickness(10),
                    BorderColor = GetResource<Color>("SecondaryColorLightTheme"),
                    BackgroundColor = GetResource<Color>("SecondaryColorLightTheme"),
                    Margin = new Thickness(15),
                    Content = contentGrid
                };

                var layout = new AutoresizeLayout();
                layout.SetValue(AutoresizeLayout.EntityPreviewProperty, true);
                layout.SetValue(AutoresizeLayout.ContentTemplateProperty, new Grid
                {
                    Children = { cardBorder }
                });

                // Each item gets a fresh scope, so registering the same name for every item never
                // collides; the name matches the image's StyleId.
                var nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(layout, nameScope);
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("SelectedGridPreviewImage", previewImage);

                return layout;
            });
        }

        /// <summary>
        /// Resolves a resource by key and type without throwing when it is absent.
        /// </summary>
        private T GetResource<T>(string key)
        {
            // A page value of another type falls through to the application lookup instead of
            // failing the cast.
            if (Resources != null && Resources.TryGetValue(key, out var pageValue) && pageValue is T pageResource)
                return pageResource;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue) && appValue is T appResource)
                return appResource;

            // When neither dictionary has a matching value, callers receive default(T), which is
            // null for Style.
            return default(T);
        }
    }
}
