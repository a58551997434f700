/*
 * Defines a Xamarin.Forms page whose only code-behind work is loading its XAML-compiled layout at
 * construction.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmptyPage : ContentPage
    {
        public EmptyPage()
        {
            InitializeComponent();
        }
    }
}
