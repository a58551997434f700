/*
 * Builds, in code, the data template for each cell style entry in the grid editor and releases the
 * editor's view model on disposal. Each generated item binds to one style entry for its preview
 * and name, but takes its apply and delete commands from the view model of GridWorkingArea, so
 * tapping an item or its delete button passes that entry back to the editor. The delete button is
 * shown by a trigger that combines the entry's IsErasable flag with the item's hover state.
 */
namespace Matrix.View.Editor
{
    using Matrix.Resources;
    using Matrix.Shared.ViewModels;
    using Matrix.View.Controls;
    using Xamarin.CommunityToolkit.Extensions;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

using Matrix.ViewModels;
    /// <summary>
    /// Grid editor view.
    /// </summary>
    public partial class GridEditorView : DisposableContent
    {

        /// <summary>
        /// Disposes the view model before the base content, so the view model's Dispose runs first;
        /// when BindingContext is null only the base disposal runs.
        /// </summary>
        public override void Dispose()
        {
            if (BindingContext != null)
                (BindingContext as GridEditorViewModel).Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Builds the template of a cell style entry: a preview, its name and a delete button shown on hover.
        /// </summary>
        private DataTemplate CreateCellStyleTemplate()
        {
            return new DataTemplate(() =>
            {
                // Root of each item: the hover-aware container whose IsMouseOver state later
                // drives the delete button's visibility.
                var cellTemplateItem = new MouseOverContentView
                {
                    StyleId = "CellTemplateItem",
                    HeightRequest = 100d
                };
                cellTemplateItem.SetValue(MouseOverContentView.MouseOverBackgroundColorProperty, Color.LightGray);

                var tapGesture = new TapGestureRecognizer();
                // Bound through GridWorkingArea because the item's own BindingContext is the style
                // entry, which has no editor commands.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.ApplyCellStyleToSelectedCellsCommand", source: GridWorkingArea));
                // The "." path passes the style entry itself as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                cellTemplateItem.GestureRecognizers.Add(tapGesture);

                var layout = new Grid
                {
                    Padding = new Thickness(10d),
                    ColumnSpacing = 10d,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Three columns: the preview at its natural width, the name taking the remaining
                // space, and the delete button at its natural width.
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // The preview has no Grid.SetColumn call, so it stays in column 0; it draws the
                // entry's fill, gradient, border and shape.
                var preview = new DynamicShape { StyleId = "Preview" };
                preview.SetBinding(DynamicShape.FillProperty, new Binding("BackgroundColor"));
                preview.SetBinding(DynamicShape.GradientTypeProperty, new Binding("Gradient"));
                preview.SetBinding(DynamicShape.PercentRadiusProperty, new Binding("BorderRadius"));
                preview.SetBinding(DynamicShape.PercentStrokeThicknessProperty, new Binding("BorderThickness"));
                preview.SetBinding(DynamicShape.SecondaryGradientFillProperty, new Binding("SecondaryGradientColor"));
                preview.SetBinding(DynamicShape.ShapeTypeProperty, new Binding("SelectedShape"));
                preview.SetBinding(DynamicShape.StrokeProperty, new Binding("BorderColor"));
                // Binding width to the preview's own height keeps it square; with the 100-unit
                // item and 10-unit padding it would be about 80 by 80.
                preview.SetBinding(VisualElement.WidthRequestProperty, new Binding("Height", source: preview));

                // Fixed sample text, restyled by the entry's font, colour and decoration bindings
                // so the preview also shows text appearance.
                var previewText = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = "Ab8"
                };
                previewText.SetBinding(Label.FontAttributesProperty, new Binding("ContentTextAttributes"));
                previewText.SetBinding(Label.FontFamilyProperty, new Binding("FontFamily"));
                previewText.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
                previewText.SetBinding(Label.TextDecorationsProperty, new Binding("ContentTextDecoration"));
                preview.Children.Add(previewText);
                layout.Children.Add(preview);

                var nameLabel = new Label
                {
                    Style = (Style)FindTemplateResource("TextStyleLight"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                layout.Children.Add(nameLabel);

                // Starts hidden; only the trigger below sets IsVisible to true.
                var deleteButton = new ReactiveLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    IsVisible = false
                };
                Grid.SetColumn(deleteButton, 2);
                deleteButton.FillingColor = (Color)FindTemplateResource("RedColor");
                deleteButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\BinMini.png"));
                deleteButton.MouseOverBorderColor = (Color)FindTemplateResource("RedColor");
                deleteButton.Style = (Style)FindTemplateResource("ReactiveMiniRoundButton");
                // Like the tap gesture, the delete command comes from the editor's view model and
                // receives the entry through the "." parameter.
                deleteButton.SetBinding(ReactiveLayout.TapCommandProperty,
                    new Binding("BindingContext.DeleteCellStyleCommand", source: GridWorkingArea));
                deleteButton.SetBinding(ReactiveLayout.TapCommandParameterProperty, new Binding("."));

                // Both conditions must hold: the entry has to be erasable and the pointer has to
                // be over this item; when either stops holding, the trigger's setter no longer
                // applies and the button returns to hidden.
                var showDeleteTrigger = new MultiTrigger(typeof(ReactiveLayout));
                showDeleteTrigger.Conditions.Add(new BindingCondition
                {
                    Binding = new Binding("IsErasable"),
                    Value = "True"
                });
                showDeleteTrigger.Conditions.Add(new BindingCondition
                {
                    Binding = new Binding("IsMouseOver", source: cellTemplateItem),
                    Value = "True"
                });
                showDeleteTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                deleteButton.Triggers.Add(showDeleteTrigger);
                layout.Children.Add(deleteButton);

                // The same DataTemplate factory runs once per displayed entry, so each item gets
                // its own gesture, bindings and trigger.
                cellTemplateItem.Content = layout;
                return cellTemplateItem;
            });
        }
    }
}
