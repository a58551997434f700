using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class GridEditorView
{
}
