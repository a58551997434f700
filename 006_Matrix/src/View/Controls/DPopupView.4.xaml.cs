using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DPopupView : ContentView
    {
        /// <summary>
        /// Starts hidden and input-transparent, so it blocks no touches.
        /// </summary>
        public DPopupView()
        {
            // Named taps like ShadowFieldTap stay null until this runs.
            InitializeComponent();
        }
    }
}
