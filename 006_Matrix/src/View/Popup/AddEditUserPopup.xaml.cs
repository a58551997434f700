using System;
using Autofac;
using Xamarin.Forms.Xaml;
using Matrix.ViewModels;
using Matrix.Shared.Models;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditUserPopup
    {
        #region ATTRIBUTES

        /// <summary>
        /// Either the caller's User or a fresh one; it is the BindingContext and is returned by
        /// Done, so edits to the Name entry land directly on it.
        /// </summary>
        User user;

        /// <summary>
        /// The user's name and image as the popup found them, put back by Cancel.
        /// </summary>
        string originalName, originalPreviewImage;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Constructors
        /// </summary>
        /// <param name="existingUser">User reference</param>
        public AddEditUserPopup(User existingUser)
        {
            InitializeComponent();

            // Center without expand keeps the popup at its content size instead of filling the
            // screen.
            VerticalOptions = new Xamarin.Forms.LayoutOptions(Xamarin.Forms.LayoutAlignment.Center, false);
            HorizontalOptions = new Xamarin.Forms.LayoutOptions(Xamarin.Forms.LayoutAlignment.Center, false);

            if (existingUser != null)
            {
                // The same instance is edited in place; Cancel puts its name and image back.
                user = existingUser;
            }
            else
            {
                user = new User();
                user.PreviewImage = "AutoUserPreview.png";
                // A new user starts with the default preview and cannot pick an image from this
                // popup.
                ImageProfileButton.IsEnabled = false;
            }

            originalName = user.Name;
            originalPreviewImage = user.PreviewImage;

            // Set last so the bindings see the final PreviewImage instead of the placeholder-less
            // default.
            BindingContext = user;
        }

        #endregion

        #region EVENTI

        /// <summary>
        /// Handles the event which returns the User.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void ReactiveLayout_Tapped(object sender, EventArgs e)
        {
            Dismiss(user);
        }

        /// <summary>
        /// Handles the tap on the top right setting image.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void userSettingsButtonTapped(object sender, EventArgs e)
        {
            App.Container.Resolve<ChooseUserViewModel>().GoToSettings(sender);
        }

        /// <summary>
        /// Handles the tap on the image button
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void ChooseImageTapped(object sender, EventArgs e)
        {
            App.Container.Resolve<ChooseUserViewModel>().GoToChooseImage();
        }

        /// <summary>
        /// Handles the cancel button tap
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void CancelButtonTapped(object sender, EventArgs e)
        {
            // A null result tells the caller nothing was confirmed.
            user.Name = originalName;
            user.PreviewImage = originalPreviewImage;
            Dismiss(null);
        }

        #endregion
    }
}
