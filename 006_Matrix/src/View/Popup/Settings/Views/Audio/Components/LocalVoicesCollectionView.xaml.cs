/*
 * A reusable content view whose layout is defined in compiled XAML; the code-behind only builds
 * that layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Helpers;
using Rg.Plugins.Popup.Pages;
using Xamarin.CommunityToolkit.ObjectModel;
using Syncfusion.ListView.XForms;

namespace Matrix.View.Popup.Settings.Views.Audio.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalVoicesCollectionView : ContentView
    {
        public LocalVoicesCollectionView()
        {
            // Builds the XAML-declared elements; anything named in the markup stays null until
            // this call runs.
            InitializeComponent();
        }
    }
}
