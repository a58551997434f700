using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.Shared.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PluginResources : ResourceDictionary
    {
        /// <summary>
        /// Resources exist only after construction, so create before merging or lookup.
        /// </summary>
        public PluginResources()
        {
            // Loads the compiled markup; without it the dictionary stays empty.
            InitializeComponent();
        }
    }
}
