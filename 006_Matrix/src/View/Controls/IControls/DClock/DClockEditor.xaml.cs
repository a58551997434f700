/*
 * Popup page used as the clock's editor. Context maps straight onto BindingContext, so code that
 * sees only IView can still supply the data the page's XAML binds to.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using System.Linq.Expressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Matrix.View.Controls.IControls.DClock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DClockEditor : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        public DClockEditor()
        {
            InitializeComponent();
        }

        public object Context { get => BindingContext; set => BindingContext = value; }
    }
}
