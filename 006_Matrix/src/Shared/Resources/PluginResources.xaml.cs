/*
 * Code-behind for a resource dictionary whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.Shared.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PluginResources : ResourceDictionary
    {
        public PluginResources()
        {
            // Loads the XAML-declared entries; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
