using Matrix.View.Controls;
using Matrix.View.Editor.Sql;
using Matrix.Xam;
using Matrix.Xam.Controls;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Syncfusion.SfNumericUpDown.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GridEditorView : DisposableContent
	{
	}
}
