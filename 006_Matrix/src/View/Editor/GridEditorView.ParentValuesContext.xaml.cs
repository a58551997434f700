/*
 * Holds an array of parent values together with a GridEditorView reference inside a private nested
 * class.
 */
using Matrix.View.Controls;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : DisposableContent
    {
        private sealed class ParentValuesContext
        {
            internal object[] parentValues;
            internal GridEditorView root;
        }
    }
}
