using FFImageLoading;
using FFImageLoading.Forms;
using Matrix.Command;
using Matrix.Delegate;
using Matrix.Extend;
using Matrix.Model;
using Matrix.Service;
using Matrix.ViewModel.Editor;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfComboBox.XForms;
using Syncfusion.SfListView.XForms;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Matrix.View.Editor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridEditorView : Matrix.View.Controls.DisposableContent
    {
    }
}
