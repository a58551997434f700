/*
 * A popup page that builds its compiled XAML layout on construction and exposes its binding
 * context as the IView Context.
 */
using Matrix.Shared.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.DSymbolArea
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DSymbolAreaEditor : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        public DSymbolAreaEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting Context replaces BindingContext, changing what the page's XAML bindings resolve
        /// against.
        /// </summary>
        public object Context { get => BindingContext; set => BindingContext = value; }
    }
}
