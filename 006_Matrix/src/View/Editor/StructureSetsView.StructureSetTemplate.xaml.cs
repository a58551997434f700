/*
 * Builds in code the visual tree for one structure set card: a preview picture under a dark
 * overlay with delete, grids and play buttons, a footer with the set's name and an options menu,
 * and a directions caption below. Styles, colors and converters come from the view's own resources
 * first and from the application's resources otherwise. Bindings created with `source: this` reach
 * commands on the page's BindingContext, while relative paths such as "Name", "PreviewImage" and
 * "." resolve against the item the card is bound to. The delete button hides itself whenever
 * StructureSetsList is in multiple selection mode.
 */
using Matrix.View.Controls;
using Matrix.Shared.ViewModels;
using Matrix.Helpers;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Exceptions;

namespace Matrix.View.Editor
{
    public partial class StructureSetsView : DisposableContent
    {
        /// <summary>
        /// Looks the key up in the local dictionary first and falls back to the application
        /// dictionary, whose indexer throws KeyNotFoundException when the key is in neither place;
        /// callers cast the result directly, so a resource of another type fails at the cast.
        /// </summary>
        private object GetTemplateResource(string key)
        {
            // Resources can be null when the view never defined any, so the check avoids a
            // NullReferenceException before the fallback.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Each call creates a new, independent tree, so no element is shared between cards; the
        /// returned ContentView has no binding context of its own and takes the item from whoever
        /// hosts it.
        /// </summary>
        private object LoadStructureSetTemplate()
        {
            // Preview area with the action buttons on top of the picture
            var previewImage = new Image
            {
                Margin = new Thickness(10),
                Aspect = Aspect.AspectFill
            };
            // The converter is fetched by key, so renaming or removing the resource breaks this
            // cast at template build time rather than at bind time.
            previewImage.SetBinding(Image.SourceProperty,
                new Binding("PreviewImage", converter: (IValueConverter)GetTemplateResource("DynamicImagePathConverter")));

            // The overlay darkens the picture so the white-bordered buttons stay readable; the
            // resource must be a boxed double or the unboxing cast throws.
            var previewShadow = new BoxView
            {
                BackgroundColor = Color.Black,
                Opacity = (double)GetTemplateResource("EntityPreviewBackgroundShadow")
            };

            var deleteButton = new ReactiveLayout();
            deleteButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\Bin.png"));
            deleteButton.Style = (Style)GetTemplateResource("ReactiveRoundButtonMedium");
            deleteButton.Margin = new Thickness(10);
            deleteButton.FillingColor = (Color)GetTemplateResource("RedColor");
            deleteButton.VerticalOptions = LayoutOptions.Start;
            deleteButton.HorizontalOptions = LayoutOptions.End;
            deleteButton.SetValue(ReactiveLayout.BorderColorProperty, Color.LightGray);
            deleteButton.SetValue(ReactiveLayout.MouseOverBorderColorProperty, Color.White);
            // The command lives on the page's BindingContext, while the parameter bound to "."
            // below is the card's own item, so DeleteCommand learns which structure set to remove.
            deleteButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.DeleteCommand", source: this));
            deleteButton.SetBinding(ReactiveLayout.TapCommandParameterProperty, new Binding("."));

            // While the list's SelectionMode equals "Multiple" the setter hides the delete button,
            // and the trigger restores visibility when the condition stops holding.
            var multipleSelectionTrigger = new DataTrigger(typeof(ReactiveLayout))
            {
                Binding = new Binding("SelectionMode", source: StructureSetsList),
                Value = "Multiple"
            };
            multipleSelectionTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            deleteButton.Triggers.Add(multipleSelectionTrigger);

            var gridsButton = new ReactiveLayout();
            gridsButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\Grid.png"));
            gridsButton.Style = (Style)GetTemplateResource("ReactiveRoundButton");
            gridsButton.SetValue(ReactiveLayout.BorderColorProperty, Color.Transparent);
            gridsButton.SetValue(ReactiveLayout.MouseOverBorderColorProperty, Color.White);
            // Integer components run from 0 to 255, so alpha 191 gives about 0.75 opacity (191 /
            // 255 ≈ 0.749); the play button uses the same fill.
            gridsButton.FillingColor = Color.FromRgba(30, 144, 255, 191);
            gridsButton.MouseOverFillingColor = (Color)GetTemplateResource("SecondaryColorLightTheme");
            // Unlike the delete button, no command parameter is bound here.
            gridsButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.GoToGridsViewCommand", source: this));

            var playButton = new ReactiveLayout();
            playButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\PlayFull.png"));
            playButton.Style = (Style)GetTemplateResource("ReactiveRoundButton");
            playButton.SetValue(ReactiveLayout.BorderColorProperty, Color.Transparent);
            playButton.SetValue(ReactiveLayout.MouseOverBorderColorProperty, Color.White);
            playButton.FillingColor = Color.FromRgba(30, 144, 255, 191);
            playButton.MouseOverFillingColor = (Color)GetTemplateResource("SecondaryColorLightTheme");
            // Visibility follows the application-wide CanPlay flag, not anything on the item, so
            // every card shows or hides its play button together.
            playButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanPlay", source: AppViewModel.App));
            playButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.PlaySelectedStructureSetCommand", source: this));

            var centerButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            centerButtons.Children.Add(gridsButton);
            centerButtons.Children.Add(playButton);

            // No rows or columns are set, so all four children share cell 0,0 and stack in
            // insertion order: picture at the bottom, overlay above it, then the buttons. Adding
            // the overlay after the buttons would cover them.
            var previewGrid = new Grid();
            previewGrid.Children.Add(previewImage);
            previewGrid.Children.Add(previewShadow);
            previewGrid.Children.Add(deleteButton);
            previewGrid.Children.Add(centerButtons);

            var previewFrame = new ThicknedFrame();
            previewFrame.SetValue(Frame.CornerRadiusProperty, 6f);
            previewFrame.SetValue(ThicknedFrame.BackgroundColorProperty, Color.White);
            previewFrame.SetValue(ThicknedFrame.BorderWidthProperty, new Thickness(0));
            previewFrame.SetValue(ThicknedFrame.BorderColorProperty, Color.Transparent);
            previewFrame.VerticalOptions = LayoutOptions.FillAndExpand;
            previewFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
            // The grid instance itself is handed to the frame as its content template.
            previewFrame.SetValue(ThicknedFrame.ContentTemplateProperty, previewGrid);

            // Footer with the structure set name and the options menu
            var structureIcon = new Image
            {
                Source = ImageSource.FromFile("Images\\StructureMini.png"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            var nameLabel = new Label
            {
                Style = (Style)GetTemplateResource("TextStyleDark"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Binds to the item's Name; TailTruncation keeps long names from pushing the menu
            // button off the footer.
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

            var menuButton = new ReactiveLayout();
            menuButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\MenuMini.png"));
            menuButton.HorizontalOptions = LayoutOptions.End;
            menuButton.VerticalOptions = LayoutOptions.Center;
            menuButton.Style = (Style)GetTemplateResource("ReactiveMenuButton");
            menuButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.ShowEntityOptionsMatrixPopupCommand", source: this));

            var footer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // Row 1 is the "Auto" row defined below, so the footer takes only its own height; the
            // preview frame stays in the default row 0, the star row, and fills the rest.
            Grid.SetRow(footer, 1);
            footer.Children.Add(structureIcon);
            footer.Children.Add(nameLabel);
            footer.Children.Add(menuButton);

            // "*,Auto" is parsed by the same converter XAML uses, yielding one star row and one
            // auto row.
            var cardGrid = new Grid
            {
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,Auto"),
                RowSpacing = 0
            };
            // Double-tapping anywhere on the card runs the same GoToGridsViewCommand as the grids
            // button.
            var doubleTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            doubleTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.GoToGridsViewCommand", source: this));
            cardGrid.GestureRecognizers.Add(doubleTap);
            cardGrid.Children.Add(previewFrame);
            cardGrid.Children.Add(footer);

            var cardFrame = new ThicknedFrame();
            cardFrame.SetValue(ThicknedFrame.BorderWidthProperty, new Thickness(10));
            cardFrame.SetValue(Frame.CornerRadiusProperty, 9f);
            // Border and background share one color, so the 10-unit border reads as an even
            // colored margin around the content.
            cardFrame.BorderColor = (Color)GetTemplateResource("SecondaryColorLightTheme");
            cardFrame.BackgroundColor = (Color)GetTemplateResource("SecondaryColorLightTheme");
            cardFrame.VerticalOptions = LayoutOptions.FillAndExpand;
            cardFrame.SetValue(ContentView.ContentProperty, cardGrid);

            var autoresizeLayout = new AutoresizeLayout();
            autoresizeLayout.SetValue(AutoresizeLayout.EntityPreviewProperty, true);
            autoresizeLayout.SetValue(AutoresizeLayout.ContentTemplateProperty, cardFrame);

            // The translation is resolved once when the tree is built and assigned as plain text
            // rather than bound; the extension is called with a null service provider.
            var directionsLabel = new Label
            {
                Text = (string)new TranslateExtension { Text = "StructureDirections" }.ProvideValue(null),
                Style = (Style)GetTemplateResource("DirectionsTextStyleLight"),
                HorizontalOptions = LayoutOptions.Center
            };

            var itemLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = 10
            };
            itemLayout.Children.Add(autoresizeLayout);
            itemLayout.Children.Add(directionsLabel);

            // The 25-unit padding spaces neighbouring cards apart when several are laid out
            // together.
            return new ContentView
            {
                Padding = new Thickness(25),
                Content = itemLayout
            };
        }
    }
}
