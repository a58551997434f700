/*
 * Builds two parts of the grid editor's UI in code: a shape preview, and a list cell that shows a
 * work item. The preview's shape, colours, gradient, border and sample text style all follow
 * bindings to its data, so it redraws as those properties change. The cell shows the first
 * configuration of its item in a square viewer.
 */
using Matrix.View.Controls;
using Newtonsoft.Json;
using Windows.UI.Xaml.Media.Animation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : DisposableContent
    {
        private DynamicShape CreateShapePreview()
        {
            var preview = new DynamicShape();
            // Takes the templated parent's binding context, so every binding path below resolves
            // against that parent's data.
            preview.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
            preview.SetBinding(DynamicShape.FillProperty, new Binding("BackgroundColor"));
            preview.SetBinding(DynamicShape.GradientTypeProperty, new Binding("Gradient"));
            preview.SetBinding(DynamicShape.PercentRadiusProperty, new Binding("BorderRadius"));
            preview.SetBinding(DynamicShape.PercentStrokeThicknessProperty, new Binding("BorderThickness"));
            preview.SetBinding(DynamicShape.SecondaryGradientFillProperty, new Binding("SecondaryGradientColor"));
            preview.SetBinding(DynamicShape.ShapeTypeProperty, new Binding("SelectedShape"));
            preview.SetBinding(DynamicShape.StrokeProperty, new Binding("BorderColor"));

            var sampleText = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Ab8"
            };
            sampleText.SetBinding(Label.FontAttributesProperty, new Binding("ContentTextAttributes"));
            sampleText.SetBinding(Label.FontFamilyProperty, new Binding("FontFamily"));
            sampleText.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
            sampleText.SetBinding(Label.TextDecorationsProperty, new Binding("ContentTextDecorations"));

            // Binds to the preview itself, not to the data, and hides the sample text while
            // ShapeType equals "None".
            var hideWithoutShape = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("ShapeType", source: preview),
                Value = "None"
            };
            hideWithoutShape.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            sampleText.Triggers.Add(hideWithoutShape);

            preview.Children.Add(sampleText);
            return preview;
        }

        private ViewCell CreateWorkItemCell()
        {
            var workItem = new PluginWorkitemViewer
            {
                Margin = new Thickness(5d),
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 61d
            };
            // Only element 0 of Configurations reaches the viewer; later configurations are not
            // bound.
            workItem.SetBinding(PluginWorkitemViewer.FirstConfigurationProperty, new Binding("Configurations[0]"));
            // Ties height to the viewer's own laid-out width to keep it square; a width of 61
            // gives a height request of 61.
            workItem.SetBinding(VisualElement.HeightRequestProperty, new Binding("Width", source: workItem));

            return new ViewCell { View = workItem };
        }
    }
}
