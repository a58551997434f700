using Matrix.CLI;
using Matrix.ViewModel.Editor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Xamarin.Popup.Controls;
using Matrix.Core.Sql.Schema;

namespace Matrix.View.Editor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridEditorView : Controls.DisposableContent
    {
    }
}
