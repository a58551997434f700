using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Matrix.View.Controls
{
    public partial class DInputLayout : ContentView
    {
    }
}
