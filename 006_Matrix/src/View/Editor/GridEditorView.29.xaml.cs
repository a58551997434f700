using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Data.SqlTypes;
using Xamarin.Forms.Internals;
using System.Linq.Expressions;
using Syncfusion.XForms.DataForm;
using Matrix.View.Controls;
using DataColumn = Matrix.View.Flow.DataColumn;
using View = Xamarin.Forms.View;

namespace Matrix.View.Editor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GridEditorView : DisposableContent
	{
	}
}
