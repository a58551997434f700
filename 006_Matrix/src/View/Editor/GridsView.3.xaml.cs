using Matrix.View.Controls;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridsView : DisposableContent
    {
    }
}
