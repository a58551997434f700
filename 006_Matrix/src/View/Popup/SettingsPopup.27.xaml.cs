using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfComboBox.XForms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Matrix.Shared.Interfaces;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPopup : global::Rg.Plugins.Popup.Pages.PopupPage, IView
    {
    }
}
