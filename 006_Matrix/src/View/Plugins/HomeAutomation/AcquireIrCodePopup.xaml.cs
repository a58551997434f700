/*
 * Popup page with compiled XAML that exposes its BindingContext as Context, so code holding it as
 * IView can set the data its bindings read.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;


namespace Matrix.View.Plugins.HomeAutomation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AcquireIrCodePopup : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        public AcquireIrCodePopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting Context replaces BindingContext, which rebinds every XAML binding on the page.
        /// </summary>
        public object Context { get => this.BindingContext; set => this.BindingContext = value; }

    }
}
