/*
 * Provides the UWP collection view renderer for DCollectionView. The constructor subscribes to the
 * renderer's own PointerEntered event, whose handler reads the event's original source. Element
 * changes are passed straight to the base renderer without extra setup.
 */
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using CollectionViewRenderer = Xamarin.Forms.Platform.UWP.CollectionViewRenderer;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Matrix.View.Controls.DCollectionView), typeof(Matrix.UWP.Renderers.DCollectionViewRenderer))]
namespace Matrix.UWP.Renderers
{
    public class DCollectionViewRenderer : CollectionViewRenderer
    {
        public DCollectionViewRenderer()
        {
            PointerEntered += DCollectionViewRenderer_PointerEntered;
        }


        private void DCollectionViewRenderer_PointerEntered(object sender, Windows.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            var item = e.OriginalSource;
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.UWP.ElementChangedEventArgs<GroupableItemsView> args)
        {
            base.OnElementChanged(args);
        }
    }
}
