/*
 * Plain content view that the selection layer uses as each item's tappable container.
 */
using Xamarin.Forms;

namespace Matrix.View.Controls.SelectionLayer
{
	public class SelectableView : ContentView
    {
        public SelectableView()
        {
        }
    }
}
