/*
 * Builds the two item templates for the jump popup: one for the current card and one for every
 * other card. Each template creates new controls for every item it shows. Those controls are bound
 * to the whole item through value converters, which are looked up by resource key on the page and
 * then on the application.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Matrix.Helpers;
using Matrix.View.Plugins;
using System.ComponentModel.DataAnnotations;
using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using ExtendedControls.ExtCollectionView.XForms.Control;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpToCardEditorView : PopupPage, IView
    {
        private DataTemplate CreateCurrentCardTemplate()
        {
            return new DataTemplate(() =>
            {
                var content = new TextImageLight();
                // The "." path hands the whole item to the converter, so the control's
                // BindingContext becomes the converter's output, not the item itself.
                content.SetBinding(BindingContextProperty, new Binding(".", converter: GetConverter("CurrentCardContentConverter")));

                return new SfBorder
                {
                    BorderColor = Color.CornflowerBlue,
                    BorderWidth = 1,
                    Content = content
                };
            });
        }

        private DataTemplate CreateCardTemplate()
        {
            return new DataTemplate(() =>
            {
                // This is a two-by-two grid in which only the bottom-right, auto-sized cell is
                // filled, so the image sits in the corner and the star rows and columns take the
                // rest of the space.
                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };

                var image = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The converter gets the whole item and must return something that Image.Source
                // accepts.
                image.SetBinding(Image.SourceProperty, new Binding(".", converter: GetConverter("JumpImageConverter")));
                Grid.SetRow(image, 1);
                Grid.SetColumn(image, 1);
                grid.Children.Add(image);

                return new Frame
                {
                    Padding = new Thickness(0),
                    CornerRadius = 3,
                    BorderColor = Color.DarkGray,
                    Content = grid
                };
            });
        }

        private IValueConverter GetConverter(string key)
        {
            // The page's own resources are checked first. If the key is there but holds something
            // that is not an IValueConverter, the result is null and the application resources are
            // not tried.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;

            return Application.Current.Resources[key] as IValueConverter;
        }
    }
}
