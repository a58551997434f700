/*
 * Forwards pointer enter and exit on a Frame renderer to MouseEnter and MouseExit on the attached
 * MouseOverLayout. It also resets the layout to its exited state whenever the renderer's element
 * changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using Matrix.View.Controls;

[assembly: ExportRenderer(typeof(MouseOverLayout), typeof(Matrix.UWP.Renderers.MouseOverLayoutRenderer))]

namespace Matrix.UWP.Renderers
{
    public class MouseOverLayoutRenderer : FrameRenderer
    {
        public MouseOverLayoutRenderer()
        {
            PointerEntered += MouseOverLayoutRenderer_PointerEntered;
            PointerExited += MouseOverLayoutRenderer_PointerExited;
        }

        private void MouseOverLayoutRenderer_PointerEntered(object sender, Windows.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (this.Element is MouseOverLayout mouseOverLayout)
            {
                mouseOverLayout.MouseEnter();
            }
        }

        private void MouseOverLayoutRenderer_PointerExited(object sender, Windows.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (this.Element is MouseOverLayout mouseOverLayout)
            {
                mouseOverLayout.MouseExit();
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            // Runs after the base call, so Element is already the new element; a newly attached
            // layout starts as not hovered, and a null or non-MouseOverLayout element is skipped.
            if (this.Element is MouseOverLayout mouseOverLayout)
            {
                mouseOverLayout.MouseExit();
            }
        }
    }
}
