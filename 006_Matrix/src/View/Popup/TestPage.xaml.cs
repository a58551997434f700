/*
 * Popup page derived from DisposableContent whose constructor only builds its layout from compiled
 * XAML.
 */
using ExtendedControls.ExtCollectionView;
using Matrix.Shared;
using Matrix.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestPage : DisposableContent
    {
        public TestPage()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
