/*
 * A popup page that exposes its Xamarin.Forms BindingContext through the IView Context property,
 * so callers can hand it any object for its XAML bindings to read.
 */
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Interfaces;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;

namespace Matrix.View.Plugins.Contacts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactsEditorView : PopupPage, IView
    {
        public ContactsEditorView()
        {
            InitializeComponent();
        }

        #region -------------- IView -----------

        public object Context
        {
            get { return BindingContext; }
            // Assigning Context replaces BindingContext, so the page's bindings re-resolve against
            // the new object.
            set { BindingContext = value; }
        }
        #endregion
    }
}
