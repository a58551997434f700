/*
 * Builds, in code, the item template for a list of users: each item is a card with an image frame
 * above a centered name label. The image binds to PreviewImage through a converter and the label
 * binds to Name, both against whichever item the list hands the template. Styles, colors and the
 * converter come through GetStaticResource, which looks in this view's resources before the
 * application's.
 */
using Matrix.Helpers;
using Matrix.Resources;
using Matrix.View.Controls;
using Newtonsoft.Json;
using Syncfusion.SfListView.XForms;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    public partial class ChooseUserView : DisposableContent
    {
        private DataTemplate CreateUserItemTemplate()
        {
            // The factory runs for each item the list creates, so every item gets its own controls
            // and bindings rather than sharing one instance.
            return new DataTemplate(() =>
            {
                var preview = new Image
                {
                    Aspect = Aspect.AspectFill
                };
                // The looked-up resource is cast directly, so a key holding something other than
                // an IValueConverter throws here while the template is built.
                preview.SetBinding(Image.SourceProperty, new Binding("PreviewImage", converter: (IValueConverter)GetStaticResource("DynamicImagePathConverter")));

                var previewFrame = new ReactiveLayout
                {
                    HeightRequest = 250d,
                    WidthRequest = 250d,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center
                };
                previewFrame.SetValue(ReactiveLayout.BorderRadiusProperty, 250f);
                previewFrame.SetValue(ReactiveLayout.BorderWidthProperty, new Thickness(4d));
                previewFrame.SetValue(ReactiveLayout.EnableTapProperty, false);
                previewFrame.BorderColor = (Color)GetStaticResource("BlueGray");
                previewFrame.MouseOverBorderColor = (Color)GetStaticResource("SelectionColor");
                // The image goes in through CustomContentProperty, not as a child, so the frame's
                // border settings wrap it.
                previewFrame.SetValue(ReactiveLayout.CustomContentProperty, preview);

                var nameLabel = new Label
                {
                    Style = (Style)GetStaticResource("HeaderText"),
                    FontAttributes = FontAttributes.None,
                    FontSize = 30d,
                    HorizontalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

                var nameStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(20d, 5d, 20d, 0d)
                };
                nameStack.Children.Add(nameLabel);

                var card = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent
                };
                card.Children.Add(previewFrame);
                card.Children.Add(nameStack);

                // The outer stack is the item's root view; its transparent background lets the
                // list's own background show between cards.
                return card;
            });
        }

        private object GetStaticResource(string key)
        {
            // A key found in the view's own dictionary wins; otherwise the application
            // dictionary's indexer is used, which fails on a key present in neither.
            if (this.Resources != null && this.Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
