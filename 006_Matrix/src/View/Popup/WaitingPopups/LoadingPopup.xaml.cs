/*
 * Shows a loading popup with an animated icon, a title label and a message bound through a
 * LoadingPopupViewModel. One constructor shows a single description; the other hands a message
 * list and interval to the view model to alternate. ChangeSettings can update the popup from any
 * thread, and OnDisappearing disposes both the view model and the loading view.
 */
using Matrix.Shared.ViewModels.Views;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup.WaitingPopups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPopup : PopupPage
    {
        private LoadingPopupViewModel viewModel;

        public LoadingPopup(string title = "", string description = "", string iconSource = "")
        {
            InitializeComponent();

            viewModel = new LoadingPopupViewModel();
            BindingContext = viewModel;

            // A blank or whitespace icon path falls back to the embedded default image.
            if(string.IsNullOrWhiteSpace(iconSource))
            {
                LoadingView.IconSource = ImageSource.FromResource("Matrix.Resources.Images.AppImages.Matrix50.png");
            }
            else
            {
                LoadingView.IconSource = ImageSource.FromResource(iconSource);
            }

            // A blank title keeps whatever text the XAML gives the label.
            if (!string.IsNullOrWhiteSpace(title))
            {
                TitleLabel.Text = title;
            }

            viewModel.CurrentMessage = description;
        }

        public LoadingPopup(List<string> messages, float timerSeconds, string title = "", string iconSource = "")
        {
            InitializeComponent();

            viewModel = new LoadingPopupViewModel();
            BindingContext = viewModel;

            if (string.IsNullOrWhiteSpace(iconSource))
            {
                LoadingView.IconSource = ImageSource.FromResource("Matrix.Resources.Images.AppImages.Matrix50.png");
            }
            else
            {
                LoadingView.IconSource = ImageSource.FromResource(iconSource);
            }

            if (!string.IsNullOrWhiteSpace(title))
            {
                TitleLabel.Text = title;
            }

            viewModel.InitializeAlternatingMessages(messages, timerSeconds);
        }

        /// <summary>
        /// Unlike the constructors, this always overwrites the title, and the default null
        /// description clears the message.
        /// </summary>
        public void ChangeSettings(string title, string description = null, int animationSpeed = 5000)
        {
            // The changes are queued onto the main thread, so callers on background threads can
            // use this.
            Device.BeginInvokeOnMainThread(() =>
            {
                TitleLabel.Text = title;
                LoadingView.AnimationSpeed = animationSpeed;

                viewModel.CurrentMessage = description;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override async void OnDisappearing()
        {
            // The view model disposal is awaited before the loading view is disposed, and
            // base.OnDisappearing runs only after both.
            await viewModel.Dispose();
            LoadingView.Dispose();

            base.OnDisappearing();
        }
    }
}
