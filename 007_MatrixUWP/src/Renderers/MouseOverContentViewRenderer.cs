/*
 * Turns pointer enter and exit on the native panel into MouseEnter and MouseExit calls on the
 * attached MouseOverContentView. It also calls MouseExit when the view is detached.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using Matrix.View.Controls;

[assembly: ExportRenderer(typeof(MouseOverContentView), typeof(Matrix.UWP.Renderers.MouseOverContentViewRenderer))]
namespace Matrix.UWP.Renderers
{
    public class MouseOverContentViewRenderer : VisualElementRenderer<Xamarin.Forms.View, Windows.UI.Xaml.Controls.Panel>
    {
        public MouseOverContentViewRenderer()
        {
            PointerEntered += MouseOverContentViewRenderer_PointerEntered;
            PointerExited += MouseOverContentViewRenderer_PointerExited;
            ElementChanged += MouseOverContentViewRenderer_ElementChanged;
        }

        private void MouseOverContentViewRenderer_PointerEntered(object sender, Windows.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            // Events that arrive while no MouseOverContentView is attached are ignored.
            if (this.Element is MouseOverContentView mouseOverContentView)
            {
                mouseOverContentView.MouseEnter();
            }
        }

        private void MouseOverContentViewRenderer_PointerExited(object sender, Windows.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (this.Element is MouseOverContentView mouseOverContentView)
            {
                mouseOverContentView.MouseExit();
            }
        }

        private void MouseOverContentViewRenderer_ElementChanged(object sender, ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            // A null new element means the view is being detached. Calling MouseExit on the old
            // view keeps it from staying hovered, because this renderer's exit handler no longer
            // sees it.
            if(e.NewElement == null)
            {
                (e.OldElement as MouseOverContentView).MouseExit();
            }
        }
    }
}
