// Stand-ins for the head's renderers whose sources are not in the first commit. App lists their assembly for Forms.Init
// and the grid editor reads whether the pointer left the custom grid; each is registered for its view and draws nothing (the
// animations' renderer starts its element's animation).
using Windows.UI.Xaml.Controls;
using Xamarin.Forms.Platform.UWP;

[assembly: ExportRenderer(typeof(Matrix.View.Controls.DynamicAnimations), typeof(Matrix.UWP.Renderers.DynamicAnimationsRenderer))]
[assembly: ExportRenderer(typeof(Matrix.View.Controls.ShapeContainer), typeof(Matrix.UWP.Renderers.ShapeContainerRenderer))]
[assembly: ExportRenderer(typeof(Matrix.View.Controls.CustomGrid.CustomGrid), typeof(Matrix.UWP.Renderers.CustomGrid.CustomGridRenderer))]
[assembly: ExportRenderer(typeof(Matrix.View.Controls.CustomGrid.SelectionControls.CentralArea), typeof(Matrix.UWP.Renderers.CustomGrid.SelectionControls.CentralAreaRenderer))]
[assembly: ExportRenderer(typeof(Matrix.View.Controls.CustomGrid.SelectionControls.Handle), typeof(Matrix.UWP.Renderers.CustomGrid.SelectionControls.HandleRenderer))]
[assembly: ExportRenderer(typeof(Matrix.View.Controls.CustomGrid.SelectionControls.SelectionBorder), typeof(Matrix.UWP.Renderers.CustomGrid.SelectionControls.SelectionBorderRenderer))]
[assembly: ExportRenderer(typeof(Matrix.View.Controls.CustomGrid.PlayerCustomGrid.PlayerCustomGrid), typeof(Matrix.UWP.Renderers.PlayerCustomGrid.PlayerCustomGridRenderer))]

namespace Matrix.UWP.Renderers
{
    /// <summary>Once loaded on the shown page, starts its element's animation (the element waits for its host to call Loaded).</summary>
    public class DynamicAnimationsRenderer : VisualElementRenderer<Matrix.View.Controls.DynamicAnimations, Panel>
    {
        public DynamicAnimationsRenderer() { Loaded += (sender, e) => Element?.Loaded(); }
    }
    public class ShapeContainerRenderer : VisualElementRenderer<Xamarin.Forms.View, Panel> { }
    public class TimingClass { }
}

namespace Matrix.UWP.Renderers.CustomGrid
{
    public class CustomGridRenderer : VisualElementRenderer<Xamarin.Forms.View, Panel>
    {
        public bool exitedFromRenderer;
    }
}

namespace Matrix.UWP.Renderers.CustomGrid.SelectionControls
{
    public class CentralAreaRenderer : VisualElementRenderer<Xamarin.Forms.View, Panel> { }
    public class HandleRenderer : VisualElementRenderer<Xamarin.Forms.View, Panel> { }
    public class SelectionBorderRenderer : VisualElementRenderer<Xamarin.Forms.View, Panel> { }
}

namespace Matrix.UWP.Renderers.PlayerCustomGrid
{
    public class PlayerCustomGridRenderer : VisualElementRenderer<Xamarin.Forms.View, Panel> { }
}
