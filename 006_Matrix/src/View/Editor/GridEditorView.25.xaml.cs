using Matrix.View.Controls;
using Matrix.View.Loading;

using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GridEditorView : DisposableContent
	{
	}
}
