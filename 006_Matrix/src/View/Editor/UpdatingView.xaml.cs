/*
 * Shows an update's progress and outcome on one page, swapping the icon, title, directions and
 * action button as the view model reports status. The constructor resolves the view model from the
 * container and keeps its resource manager before loading the XAML. OnAppearing draws the
 * in-progress state, subscribes to status changes, then starts the view model's initialization
 * with the stored version. Each status maps to a set method that reads localized strings first and
 * then applies all control changes on the main thread, always through displayIcon.
 */
using System;
using System.Globalization;
using Autofac;
using Matrix.View.Controls;
using Matrix.ViewModels;
using Matrix.Shared.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatingView : DisposableContent
    {
        /// <summary>
        /// Kept from the constructor because InitializeAsync only runs once the page appears.
        /// </summary>
        readonly Version oldVersion;
        System.Resources.ResourceManager resourceManager { get; set; }
        
        public UpdatingView(Version oldVersion)
        {
            this.oldVersion = oldVersion;

            BindingContext = App.Container.Resolve<UpdatingViewModel>();
            // Must be set before any set method runs, since each one reads its strings from it.
            resourceManager = (BindingContext as UpdatingViewModel).ResourceManager;
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // Draws the in-progress state at once so the page has content while initialization is
            // awaited.
            setUpdatingView();

            (BindingContext as UpdatingViewModel).UpdateStatusChanged += UpdatingView_UpdateStatusChanged;

            // The handler is subscribed before this await, so status changes raised during
            // initialization still reach the page.
            await (BindingContext as UpdatingViewModel).InitializeAsync(oldVersion);

            base.OnAppearing();
        }

        /// <summary>
        /// Each set method posts its UI work to the main thread, so this handler itself touches no
        /// controls.
        /// </summary>
        void UpdatingView_UpdateStatusChanged(object sender, UpdateStatus e)
        {
            switch (e)
            {
                // None leaves whatever view is currently shown.
                case UpdateStatus.None:
                    break;
                case UpdateStatus.Loading:
                    setLoadingView();
                    break;
                case UpdateStatus.Updating:
                    setUpdatingView();
                    break;
                case UpdateStatus.Failed:
                    setErrorView();
                    break;
                case UpdateStatus.Aborted:
                    setAbortedView();
                    break;
                case UpdateStatus.Completed:
                    setCompletedView();
                    break;
            }
        }

        void setLoadingView()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                setUpdatingView();
                UpdateInfoView.IsVisible = false;
            });
        }

        void setUpdatingView()
        {
            // Strings are looked up before dispatching, and the lambda captures the results.
            var title = resourceManager.GetString("MatrixUpdateInProgressTitle", CultureInfo.CurrentCulture);
            var directions = resourceManager.GetString("MatrixUpdateInProgressDirections", CultureInfo.CurrentCulture);

            Device.BeginInvokeOnMainThread(() =>
            {
                displayIcon("Matrix.Resources.Images.AppImages.Matrix50.png");

                // Turns the icon from 0 to 360 degrees every 3000 ms, at 16 ms per frame,
                // repeating until displayIcon aborts it by this name. It is committed after
                // displayIcon has reset the rotation.
                new Animation(v => Icon.Rotation = v, 0, 360)
                    .Commit(this, "RotateMatrixLogoAnimation", 16, 3000, repeat: () => true);

                TitleLabel.Text = title;
                DirectionsLabel.Text = directions;
                UpdateInfoView.IsVisible = true;
                ActionButton.IsVisible = false;
            });
        }

        void setErrorView()
        {
            var title = resourceManager.GetString("MatrixUpdateFailedTitle", CultureInfo.CurrentCulture);
            var directions = resourceManager.GetString("MatrixUpdateFailedDirections", CultureInfo.CurrentCulture);
            var actionButtonText = resourceManager.GetString("Retry", CultureInfo.CurrentCulture);

            Device.BeginInvokeOnMainThread(() =>
            {
                displayIcon("Matrix.Resources.Images.AppImages.Warning_Orange_50x50.png");
                TitleLabel.Text = title;
                DirectionsLabel.Text = directions;
                UpdateInfoView.IsVisible = false;
                ActionButton.IsVisible = true;
                ActionButton.Text = actionButtonText;
                // Retry runs the restart command with the view model's OldVersion as its
                // parameter.
                ActionButton.TapCommand = (BindingContext as UpdatingViewModel).RestartUpdateCommand;
                ActionButton.TapCommandParameter = (BindingContext as UpdatingViewModel).OldVersion;
            });
        }

        void setAbortedView()
        {
            var title = resourceManager.GetString("MatrixUpdateAbortedTitle", CultureInfo.CurrentCulture);
            var directions = resourceManager.GetString("MatrixUpdateAbortedDirections", CultureInfo.CurrentCulture);
            var actionButtonText = resourceManager.GetString("UpdateMatrix", CultureInfo.CurrentCulture);

            Device.BeginInvokeOnMainThread(() =>
            {
                displayIcon("Matrix.Resources.Images.AppImages.Close_Red_50x50.png");
                TitleLabel.Text = title;
                DirectionsLabel.Text = directions;
                UpdateInfoView.IsVisible = false;
                ActionButton.IsVisible = true;
                ActionButton.Text = actionButtonText;
                // Uses the same command and parameter as the failed state; only the icon and texts
                // differ.
                ActionButton.TapCommand = (BindingContext as UpdatingViewModel).RestartUpdateCommand;
                ActionButton.TapCommandParameter = (BindingContext as UpdatingViewModel).OldVersion;
            });
        }

        void setCompletedView()
        {
            var title = resourceManager.GetString("MatrixUpdateCompletedTitle", CultureInfo.CurrentCulture);
            var directions = resourceManager.GetString("MatrixUpdateCompletedDirections", CultureInfo.CurrentCulture);
            var actionButtonText = resourceManager.GetString("CloseMatrix", CultureInfo.CurrentCulture);

            Device.BeginInvokeOnMainThread(() =>
            {
                displayIcon("Matrix.Resources.Images.AppImages.Checked_Green_50x50.png");
                TitleLabel.Text = title;
                DirectionsLabel.Text = directions;
                UpdateInfoView.IsVisible = false;
                ActionButton.IsVisible = true;
                ActionButton.Text = actionButtonText;
                // Switches the button to the close command and does not assign
                // TapCommandParameter.
                ActionButton.TapCommand = (BindingContext as UpdatingViewModel).CloseMatrixCommand;
            });
        }

        /// <summary>
        /// Resets the icon, loads an embedded resource image and springs it from scale 0 to 1 over
        /// 750 ms. Being async void, callers continue without waiting for the scaling to finish.
        /// </summary>
        async void displayIcon(string sourcePath)
        {
            // The name must match the one given to Commit, or the spin would keep running on the
            // new icon.
            this.AbortAnimation("RotateMatrixLogoAnimation");
            Icon.Rotation = 0;
            // Scale 0 hides the icon so the new image grows in from nothing.
            Icon.Scale = 0;

            Icon.Source = ImageSource.FromResource(sourcePath);
            await Icon.ScaleTo(1, 750, Easing.SpringOut);
        }
    }
}
