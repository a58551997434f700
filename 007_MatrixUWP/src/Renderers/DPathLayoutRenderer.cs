/*
 * Forwards UWP pointer enter and exit events on the native frame of a DPathLayout to the control's
 * MouseEnter and MouseExit. Unlike the button renderer, it changes no colors or resources, so any
 * hover visuals are left to the shared control.
 */
using Matrix.View.Controls;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Matrix.View.Controls.DPathLayout), typeof(Matrix.UWP.Renderers.DPathLayoutRenderer))]
namespace Matrix.UWP.Renderers
{
    public class DPathLayoutRenderer : Xamarin.Forms.Platform.UWP.FrameRenderer
    {
        public DPathLayoutRenderer()
        {
            PointerEntered += DPathLayoutRenderer_PointerEntered;
            PointerExited += DPathLayoutRenderer_PointerExited;
        }

        private void DPathLayoutRenderer_PointerEntered(object sender, Windows.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            // A null result from the cast, when no DPathLayout is attached yet, skips the
            // forwarding call.
            var view = this.Element as DPathLayout;
            if (view != null)
            {
                view.MouseEnter();

            }
        }

        private void DPathLayoutRenderer_PointerExited(object sender, Windows.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            var view = this.Element as DPathLayout;
            if (view != null)
            {
                view.MouseExit();

            }
        }
    }
}
