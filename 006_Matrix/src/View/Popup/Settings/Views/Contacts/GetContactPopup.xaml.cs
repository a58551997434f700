/*
 * Shows a UserContact in a popup whose XAML binds to it, lets the user open an image chooser, and
 * closes with the contact on Done or null on Cancel.
 */
namespace Matrix.View.Popup.Settings.Views.Contacts
{
    using System;
    using Autofac;
    using Matrix.Shared.Interfaces.Services;
    using Matrix.Shared.ViewModels;
    using Xamarin.Forms.Xaml;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GetContactPopup : global::Matrix.View.Controls.MatrixPopup
    {
        private UserContact userContact { get; }

        public GetContactPopup(UserContact userContact)
        {
            this.userContact = userContact;
            InitializeComponent();
            // Set after InitializeComponent so the XAML bindings resolve against the contact.
            BindingContext = userContact;
        }

        private async void ContactImageRectiveLayout_Tapped(object sender, EventArgs e)
        {
            // The navigation service is resolved from the container on each tap.
            await App.Container.Resolve<INavigationService>().ShowRGPopupAsync<ChooseImagePopup>(new ChooseImagePopup("ContactPreviewImage"));
        }

        private void CancelReactiveLayout_Tapped(object sender, EventArgs e)
        {
            // A null result lets the caller tell a cancel from a confirm.
            Dismiss(null);
        }

        private void DoneReactiveLayout_Tapped(object sender, EventArgs e)
        {
            // Returns the same instance the view was bound to, so edits made through bindings come
            // back with it.
            Dismiss(userContact);
        }
    }
}
