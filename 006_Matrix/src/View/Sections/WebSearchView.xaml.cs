/*
 * A content view whose constructor only builds the controls declared in its compiled XAML markup.
 */
using Matrix.View.Controls;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Sections
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebSearchView : ContentView
    {
        public WebSearchView()
        {
            // Loads the XAML markup, so fields named in it are unset before this call.
            InitializeComponent();
        }
    }
}
