/*
 * Relays native pointer and gesture events on this panel to the matching methods of the
 * ReactiveLayout it renders, such as entry, exit, press, release, right tap and hold. When the
 * renderer loses its element, the old layout is told to run ManageValues("Save") and then
 * MouseExit. Handlers are attached once in the constructor and act on whatever Element is current
 * when an event fires.
 */
using Matrix.UWP.Renderers;
using Matrix.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using Windows.UI.Xaml.Input;

[assembly: ExportRenderer(typeof(ReactiveLayout), typeof(ReactiveLayoutRenderer))]
namespace Matrix.UWP.Renderers
{
    public class ReactiveLayoutRenderer : VisualElementRenderer<Xamarin.Forms.View, Windows.UI.Xaml.Controls.Panel>
    {
        public ReactiveLayoutRenderer()
        {
            // Attached once here for the renderer's lifetime, independent of which element is set.
            PointerEntered += ReactiveLayoutRenderer_PointerEntered;
            PointerExited += ReactiveLayoutRenderer_PointerExited;
            PointerPressed += ReactiveLayoutRenderer_PointerPressed;
            PointerReleased += ReactiveLayoutRenderer_PointerReleased;
            RightTapped += ReactiveLayoutRenderer_RightTapped;
            Holding += ReactiveLayoutRenderer_Holding;
            ElementChanged += ReactiveLayoutRenderer_ElementChanged;
        }

        private void ReactiveLayoutRenderer_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            // The as-cast with ?. makes events no-ops while no ReactiveLayout is assigned.
            var currentControl = Element as ReactiveLayout;
            currentControl?.MouseEnter();
        }
        private void ReactiveLayoutRenderer_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            var currentControl = Element as ReactiveLayout;
            currentControl?.MouseExit();
        }
        private void ReactiveLayoutRenderer_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            var currentControl = Element as ReactiveLayout;
            currentControl?.ReactiveLayoutPressed();
        }
        private void ReactiveLayoutRenderer_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            var currentControl = Element as ReactiveLayout;
            currentControl?.ReactiveLayoutReleased();
        }
        private void ReactiveLayoutRenderer_RightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            var currentControl = Element as ReactiveLayout;
            currentControl?.ReactiveLayoutRightTapped();
        }
        private void ReactiveLayoutRenderer_Holding(object sender, HoldingRoutedEventArgs e)
        {
            var currentControl = Element as ReactiveLayout;
            currentControl?.ReactiveLayoutHolding();
        }
        private void ReactiveLayoutRenderer_ElementChanged(object sender, ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            // A null NewElement means the element is being detached; the old layout saves its
            // values, then gets MouseExit so it does not stay in a hovered state. Unlike the
            // pointer handlers, this casts directly and relies on the old element being a
            // ReactiveLayout.
            if (e.NewElement == null)
            {
                ((ReactiveLayout)e.OldElement).ManageValues("Save");
                ((ReactiveLayout)e.OldElement).MouseExit();
            }
        }
    }
}
