/*
 * A compiled-XAML popup page whose Context property passes straight through to its binding
 * context.
 */
using Matrix.Shared.Interfaces;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.HomeAutomation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeAutomationEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView
    {

        /// <summary>
        /// Setting Context to a new value fires OnBindingContextChanged.
        /// </summary>
        public object Context
        {
            get { return BindingContext; }
            set { BindingContext = value; }
        }



        public HomeAutomationEditorView()
        {
            InitializeComponent();
        }


        protected override void OnBindingContextChanged()
        {
            // The base call lets Xamarin.Forms pass the new context on to child elements.
            base.OnBindingContextChanged();


        }


    }
}
