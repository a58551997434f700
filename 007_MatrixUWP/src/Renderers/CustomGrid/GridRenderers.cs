// Stand-ins for the head's renderers whose sources are not in the first commit. App lists their assembly for Forms.Init
// and the grid editor reads whether the pointer left the custom grid; they register for no view, so nothing uses them to draw.
using Windows.UI.Xaml.Controls;
using Xamarin.Forms.Platform.UWP;

namespace Matrix.UWP.Renderers
{
    public class DynamicAnimationsRenderer : VisualElementRenderer<Xamarin.Forms.View, Panel> { }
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
