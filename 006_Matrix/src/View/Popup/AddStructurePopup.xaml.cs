using Matrix.Helpers;
using Matrix.Shared.Models;
using Syncfusion.SfPopupLayout.XForms;
using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    /// <summary>
    /// Lets the user enter the name of a new structure
    /// and returns it when the popup is confirmed
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddStructurePopup : Xamarin.CommunityToolkit.UI.Views.Popup
    {
        /// <summary>
        /// The Structure is created once per popup, so confirming always returns the same instance
        /// the entry edited, never a fresh or null value.
        /// </summary>
        public AddStructurePopup()
        {
            this.InitializeComponent();
            structure = new Structure();
            // Binding to the structure lets the entry write Name straight into the object returned
            // on confirm.
            this.BindingContext = structure;
        }

        private Structure structure;

        /// <summary>
        /// This method handles the close popup control event.
        /// </summary>
        public void CloasePopup_Tapped(object sender, EventArgs e)
        {
            // Null tells the caller nothing was created.
            Dismiss(null);
        }

        /// <summary>
        /// This method handles the done control event.
        /// </summary>
        public void Done_Tapped(object sender, EventArgs e)
        {
            Dismiss(structure);
        }
    }
}
