/*
 * Resource dictionary filled from its paired XAML markup, which is compiled at build time.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.Shared.Resources
{
    /// <summary>
    /// Class for Shared Resources
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SharedResources : ResourceDictionary
    {
        public SharedResources()
        {
            // Without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
