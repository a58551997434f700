using Matrix.View.Controls;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : DisposableContent
    {
    }
}
