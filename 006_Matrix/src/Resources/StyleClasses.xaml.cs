using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GlobalResources : ResourceDictionary
    {
    }
}
