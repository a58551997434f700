/*
 * A popup page that also implements IView, whose Context property sets the data its compiled XAML
 * binds to.
 */
using Matrix.Shared.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.PredictionCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PredictionCellEditor : Rg.Plugins.Popup.Pages.PopupPage, Shared.Interfaces.IView
    {
        public PredictionCellEditor()
        {
            InitializeComponent();
        }



        /// <summary>
        /// Reads and writes BindingContext directly, so assigning Context rebinds every control in
        /// the page.
        /// </summary>
        public object Context { get => BindingContext; set => BindingContext = value; }
    }
}
