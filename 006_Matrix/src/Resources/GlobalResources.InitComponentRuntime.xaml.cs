/*
 * Fills the GlobalResources resource dictionary by parsing its XAML at run time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.Resources
{
    public partial class GlobalResources : ResourceDictionary
    {
        private void __InitComponentRuntime() {
            // The type argument tells Xamarin.Forms which XAML to load into this instance.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml<GlobalResources>(this, typeof(global::Matrix.Resources.GlobalResources));
        }
    }
}
