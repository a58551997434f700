/*
 * Code-behind for a license authentication page. It resolves its view model from the container and
 * shows a loading popup while the view model reports license validation or registration work. It
 * also slides between an activation-code panel and a registration panel. Start events push the
 * popup and completed events pop it. A successful validation, the trial button or the undo button
 * runs AnimateBody, whose direction depends on the Checked flag. Handlers are attached when the
 * binding context changes and detached when the page disappears, and a text handler regroups
 * entered codes with dashes.
 */
using Autofac;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.ViewModels.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.View.Controls;
using Matrix.View.Popup.WaitingPopups;
using Matrix.Shared.Utility;
using Org.BouncyCastle.Utilities;
using Matrix.Shared.Utility.Events;

namespace Matrix.View.Editor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationPage : DisposableContent
    {
        /// <summary>
        /// False while the activation-code panel is shown and true after sliding to the
        /// registration panel; only AnimateBody flips it, after its animation finishes.
        /// </summary>
        bool Checked;
        public AuthenticationPage()
        {
            // Setting the binding context raises OnBindingContextChanged, so the view-model
            // handlers are attached before InitializeComponent builds the XAML.
            this.BindingContext = App.Container.Resolve<AuthenticationViewModel>();
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var AuthenticationVM = this.BindingContext as AuthenticationViewModel;
            if (AuthenticationVM != null)
            {
                // Each handler is removed before it is added, so setting the binding context again
                // to the same view model leaves one subscription, not two.
                AuthenticationVM.LicenseValidationStart -= AuthenticationVM_LicenseValidationStart;
                AuthenticationVM.LicenseValidationStart += AuthenticationVM_LicenseValidationStart;

                AuthenticationVM.LicenseValidationCompleted -= AuthenticationVM_LicenseValidationCompleted;
                AuthenticationVM.LicenseValidationCompleted += AuthenticationVM_LicenseValidationCompleted;

                AuthenticationVM.LicenseRegistrationStart -= AuthenticationVM_LicenseRegistrationStart;
                AuthenticationVM.LicenseRegistrationStart += AuthenticationVM_LicenseRegistrationStart;

                AuthenticationVM.LicenseRegistrationCompleted -= AuthenticationVM_LicenseRegistrationCompleted;
                AuthenticationVM.LicenseRegistrationCompleted += AuthenticationVM_LicenseRegistrationCompleted;
            }
        }

        private void AuthenticationVM_LicenseValidationStart(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns as soon as the popup push
            // starts.
            ShowLoadingView();
        }

        private void AuthenticationVM_LicenseValidationCompleted(object sender, BoolEventArgs e)
        {
            HideLoadingView();
            // Only a successful validation moves on to the registration panel; on failure the
            // popup just closes.
            if (e.Result)
                AnimateBody();
        }

        private void AuthenticationVM_LicenseRegistrationStart(object sender, EventArgs e)
        {
            ShowLoadingView();
        }

        private void AuthenticationVM_LicenseRegistrationCompleted(object sender, BoolEventArgs e)
        {
            HideLoadingView();
        }


        /// <summary>
        /// Resolves the navigation service on each call and pushes a LoadingPopup built with three
        /// empty string arguments.
        /// </summary>
        private async Task ShowLoadingView()
        {
            var PopupService = App.Container.Resolve<INavigationService>();
            LoadingPopup Loading = new LoadingPopup("", "", "");
            await PopupService.ShowRGPopupAsync(Loading);
        }

        private async Task HideLoadingView()
        {
            var PopupService = App.Container.Resolve<INavigationService>();
            // Pops the top popup, so each completed event undoes the push made by its start event.
            await PopupService.PopRGPopupAsync();
        }

        private void StartTrialButton_Tapped(object sender, EventArgs e)
        {
            var AuthenticationVM = this.BindingContext as AuthenticationViewModel;
            if (AuthenticationVM != null)
                AuthenticationVM.LicenseCode = string.Empty;

            AnimateBody();
        }

        protected async override void OnAppearing()
        {
            // The view model is initialised with a null argument before the base appearing logic
            // runs.
            await (BindingContext as AuthenticationViewModel).InitializeAsync(null);

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            var AuthenticationVM = this.BindingContext as AuthenticationViewModel;
            if (AuthenticationVM != null)
            {
                AuthenticationVM.LicenseValidationStart -= AuthenticationVM_LicenseValidationStart;
                AuthenticationVM.LicenseValidationCompleted -= AuthenticationVM_LicenseValidationCompleted;

                AuthenticationVM.LicenseRegistrationStart -= AuthenticationVM_LicenseRegistrationStart;
                AuthenticationVM.LicenseRegistrationCompleted -= AuthenticationVM_LicenseRegistrationCompleted;
            }

            base.OnDisappearing();
        }
   
        /// <summary>
        /// The Checked flag picks the direction of a 150 ms cubic-out slide. When it is false, the
        /// header moves 500 units left and the body 500 right, then the panels swap visibility.
        /// When it is true, the visibility swap comes first so the activation panel is on screen
        /// while both parts move 500 units back.
        /// </summary>
        private async void AnimateBody()
        {
            var Span = 150;
            if (!Checked)
            {
                List<Task> Animations = new List<Task>();
                Animations.Add(CheckActivationCodeHeader.LayoutTo(new Rectangle(CheckActivationCodeHeader.Bounds.X - 500, CheckActivationCodeHeader.Bounds.Y, CheckActivationCodeHeader.Bounds.Width, CheckActivationCodeHeader.Bounds.Height), (uint)Span, Easing.CubicOut));
                Animations.Add(CheckActivationCodeBody.LayoutTo(new Rectangle(CheckActivationCodeBody.Bounds.X + 500, CheckActivationCodeBody.Bounds.Y, CheckActivationCodeBody.Bounds.Width, CheckActivationCodeBody.Bounds.Height), (uint)Span, Easing.CubicOut));
                // Waits for both slides so the panels swap only after the movement ends.
                await Task.WhenAll(Animations);
                CheckActivationCode.IsVisible = false;
                RegistrationInfo.IsVisible = true;

                Checked = true;
            }
            else
            {
                RegistrationInfo.IsVisible = false;
                CheckActivationCode.IsVisible = true;

                List<Task> Animations = new List<Task>();
                Animations.Add(CheckActivationCodeHeader.LayoutTo(new Rectangle(CheckActivationCodeHeader.Bounds.X + 500, CheckActivationCodeHeader.Bounds.Y, CheckActivationCodeHeader.Bounds.Width, CheckActivationCodeHeader.Bounds.Height), (uint)Span, Easing.CubicOut));
                Animations.Add(CheckActivationCodeBody.LayoutTo(new Rectangle(CheckActivationCodeBody.Bounds.X - 500, CheckActivationCodeBody.Bounds.Y, CheckActivationCodeBody.Bounds.Width, CheckActivationCodeBody.Bounds.Height), (uint)Span, Easing.CubicOut));
                await Task.WhenAll(Animations);

                Checked = false;
            }
        }

        /// <summary>
        /// Runs the same toggle; from the registration panel it slides back to the activation-code
        /// panel.
        /// </summary>
        private void UndoButton_Tapped(object sender, EventArgs e)
        {
            AnimateBody();
        }

        private void Entry_TextChanged(object sender,TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            if (entry == null) return;

            string text = e.NewTextValue;
            string oldtext = e.OldTextValue;

            int textLength = text.Length;
            // OldTextValue can be null on the first change; comparing with a null length yields
            // false, so no backspace is assumed.
            bool backspace = textLength < oldtext?.Length;
            string noDashText = text.Replace("-", "");
            // When a deletion removes a trailing dash, the character before it is dropped too, or
            // regrouping would just put the dash back. Example: "ABCD-" becomes "ABCD", which is
            // reduced to "ABC".
            if (backspace && !String.IsNullOrEmpty(oldtext) && oldtext.EndsWith("-") && noDashText.Length > 0)
                noDashText = noDashText.Substring(0, noDashText.Length - 1);

            var list = new List<char>();
            for (int i = 0; i < noDashText.Length; i++)
            {
                list.Add(noDashText[i]);
                // A dash follows characters 4, 8 and 12 (i = 3, 7, 11), never the 16th. For
                // example, "ABCDEFGH" becomes "ABCD-EFGH-".
                if ((i + 1) % 4 == 0 && i < 15)
                    list.Add('-');
            }

            string strFormatted = new string(list.ToArray());
            // Writing Text fires this handler again; the second pass yields the same string and
            // stops here.
            if (entry.Text != strFormatted)
                entry.Text = strFormatted;
        }
    }
}
