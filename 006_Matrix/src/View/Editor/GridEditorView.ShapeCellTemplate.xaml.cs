/*
 * Builds the data template for a grid editor cell: each instance is a light-blue Grid holding a
 * shape container bound to the item's displayed view model, with a small delete button layered
 * over it. The delete button's command comes from GridWorkingArea's binding context and receives
 * the item's AssociatedCell. Its visibility follows the item count of BottomCardsList through a
 * converter.
 */
using Matrix.View.Controls;
using Matrix.View.Controls.IControls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : DisposableContent
    {

        private DataTemplate CreateShapeCellTemplate()
        {
            // The factory runs once per realized item, so each cell gets its own controls and name
            // scope.
            return new DataTemplate(() =>
            {
                var cellGrid = new Grid();
                var nameScope = new NameScope();
                // A separate name scope per cell lets every instance register "ShapeCont" without
                // clashing.
                NameScope.SetNameScope(cellGrid, nameScope);

                var shapeContainer = new EditorShapeContainer();
                ((INameScope)nameScope).RegisterName("ShapeCont", shapeContainer);
                if (shapeContainer.StyleId == null)
                {
                    shapeContainer.StyleId = "ShapeCont";
                }

                cellGrid.BackgroundColor = Color.LightBlue;

                shapeContainer.SetBinding(BindableObject.BindingContextProperty, new Binding("DisplayedIControlViewModel"));
                // The container's BindingContext is now DisplayedIControlViewModel, so
                // "CurrentValue" is read from that view model, not from the cell item.
                shapeContainer.SetBinding(EditorShapeContainer.ContentConfigurationProperty, new Binding("CurrentValue", BindingMode.OneWay));
                shapeContainer.SetValue(EditorShapeContainer.ContentProperty, new IControlViewsManager());
                cellGrid.Children.Add(shapeContainer);

                var deleteButton = new ReactiveLayout();
                deleteButton.Margin = new Thickness(5d);
                deleteButton.FillingColor = (Color)FindTemplateResource("RedColor");
                deleteButton.HorizontalOptions = LayoutOptions.End;
                deleteButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\BinMini.png"));
                // The explicit source makes the count come from BottomCardsList rather than from
                // the cell item.
                deleteButton.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                    "ItemsSource.Count",
                    BindingMode.OneWay,
                    (IValueConverter)FindTemplateResource("CheckDeleteCellButtonVisibilityConverter"),
                    source: BottomCardsList));
                deleteButton.SetValue(ReactiveLayout.MouseOverBorderColorProperty, Color.White);
                deleteButton.Style = (Style)FindTemplateResource("ReactiveMiniRoundButton");
                // The command is taken from GridWorkingArea's BindingContext because the cell's
                // own context is the item, while the parameter on the next line does come from the
                // item.
                deleteButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.DeleteCellCommand", source: GridWorkingArea));
                deleteButton.SetBinding(ReactiveLayout.TapCommandParameterProperty, new Binding("AssociatedCell"));
                deleteButton.VerticalOptions = LayoutOptions.Start;
                cellGrid.Children.Add(deleteButton);

                return cellGrid;
            });
        }
    }
}
