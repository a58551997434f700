/*
 * Hooks the UWP pointer enter and exit events of a DOverButton's native button and forwards them
 * to the shared control's MouseEnter and MouseExit. On enter it also puts the control's hover
 * color into the application-level "ButtonBackgroundPointerOver" brush. On exit it sets the
 * background back to NormalBackgroundColor.
 */
using Matrix.View.Controls;
using Xamarin.Forms.Platform.UWP;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Matrix.View.Controls.DOverButton), typeof(Matrix.UWP.Renderers.DOverButtonRenderer))]
namespace Matrix.UWP.Renderers
{
    public class DOverButtonRenderer : Xamarin.Forms.Platform.UWP.ButtonRenderer
    {
        public DOverButtonRenderer()
        {
            PointerEntered += DOverButtonRenderer_PointerEntered;
            PointerExited += DOverButtonRenderer_PointerExited;
        }


        private void DOverButtonRenderer_PointerEntered(object sender, Windows.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            // The `as` cast yields null when Element is absent or not a DOverButton, and then the
            // pointer event is ignored.
            var view = this.Element as DOverButton;
            if (view != null)
            {
                view.MouseEnter();
                // This writes to the application resource dictionary by key, so the brush holds
                // the hover color of the last button entered.
                Windows.UI.Xaml.Application.Current.Resources["ButtonBackgroundPointerOver"] = new Windows.UI.Xaml.Media.SolidColorBrush(view.MouseOverBackgroundColor.ToWindowsColor());
            }
        }

        private void DOverButtonRenderer_PointerExited(object sender, Windows.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            var view = this.Element as DOverButton;
            if (view != null)
            {
                view.MouseExit();
                view.BackgroundColor = view.NormalBackgroundColor;
            }
        }

    }
}
