/*
 * Forwards pointer releases from the grid editor page to its custom grid. When the grid's renderer
 * reports that the pointer has left it, the page calls the grid's OnPointerReleased, so a release
 * outside the grid still reaches it.
 */
using System.Runtime.CompilerServices;
using Matrix.UWP.Renderers;
using Matrix.UWP.Renderers.CustomGrid;
using Matrix.View.Editor;
using Windows.Foundation;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Matrix.View.Editor.GridEditorView), typeof(Matrix.UWP.Renderers.GridEditorViewRenderer))]
namespace Matrix.UWP.Renderers
{
    public class GridEditorViewRenderer : PageRenderer
    { 
        public GridEditorViewRenderer()
        {
            PointerReleased += GridEditorViewRenderer_PointerReleased;
        }

        // This triggers before the CustomGrid PointerReleased events. 
        private void GridEditorViewRenderer_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            if (this.Element is GridEditorView gridEditorView)
            {              
                // Only releases that come after the pointer exited the grid's renderer are
                // forwarded; releases inside the grid are left to the grid's own handlers.
                if((gridEditorView.Custom_Grid != null) && (gridEditorView.Custom_Grid.GetOrCreateRenderer() as CustomGridRenderer).exitedFromRenderer)
                {
                    gridEditorView.Custom_Grid.OnPointerReleased();
                }
            }
        }
    }
}
