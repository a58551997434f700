using Matrix.View.Controls;
using Xamarin.Forms;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : DisposableContent
    {
    }
}
