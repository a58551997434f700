using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Matrix.Models;

using Matrix.View.Controls;

namespace Matrix.View.Editor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StructureSetsView : DisposableContent
	{    
	}
}
