/*
 * Restyles every Community Toolkit Popup on UWP once an element is attached. Light dismiss overlay
 * is turned off, the flyout presenter gets a style with no border and a transparent background,
 * and the target page renderer's transform origin moves to its top-left corner.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using Matrix.UWP.Renderers;

[assembly: ExportRenderer(typeof(Popup), typeof(MatrixPopupRenderer))]
namespace Matrix.UWP.Renderers
{
    public class MatrixPopupRenderer : PopupRenderer
    {
        public MatrixPopupRenderer()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<BasePopup> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                LightDismissOverlayMode = LightDismissOverlayMode.Off;

                // Retrieve the Current Style (either default or passed into Flyout.FlyoutPresenterStyle
                var currentStyle = FlyoutPresenterStyle;

                // Create NEW Style that Target FlyoutPresenter, and include Current Style
                var newStyle = new Windows.UI.Xaml.Style();
                newStyle.TargetType = typeof(FlyoutPresenter);
                // Chaining to the current style keeps its setters; only border thickness and
                // background are overridden by the setters below.
                newStyle.BasedOn = currentStyle;

                // Override the Border Thickness Setting
                newStyle.Setters.Add(new Windows.UI.Xaml.Setter(Control.BorderThicknessProperty, new Windows.UI.Xaml.Thickness(0)));
                newStyle.Setters.Add(new Windows.UI.Xaml.Setter(Control.BackgroundProperty, Color.Transparent.ToWindowsColor()));

                // Assigning a new style, instead of adding setters to the current one, leaves the
                // existing style object untouched.
                FlyoutPresenterStyle = newStyle;

                ((Target as PageRenderer).RenderTransformOrigin) = new Windows.Foundation.Point(0, 0);

            }
        }
    }
}
