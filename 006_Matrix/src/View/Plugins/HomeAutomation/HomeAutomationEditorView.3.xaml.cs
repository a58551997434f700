using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Interfaces;

namespace Matrix.View.Plugins.HomeAutomation;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HomeAutomationEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView
{
    /// <summary>
    /// Popup stays open on background taps; CloseWhenBackgroundIsClicked is false in XAML.
    /// </summary>
    public HomeAutomationEditorView()
    {
        InitializeComponent();
    }
}
