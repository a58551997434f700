using Syncfusion.DataSource;
using Syncfusion.XForms.ComboBox;
using System.Runtime.InteropServices.WindowsRuntime;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Helpers.IControlConverters;
using Matrix.Shared.Enums;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;

namespace Matrix.View.Editor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridEditorView : DisposableContent
    {
    }
}
