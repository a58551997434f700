using Xamarin.Forms;

namespace Matrix.View.Controls
{
    /// <summary>
    /// Plain content cell with no behaviour of its own; content is supplied through ContentView.
    /// </summary>
    internal class CustomCollectionViewCell : ContentView
    {
        public CustomCollectionViewCell()
        {

        }
    }
}
