/*
 * A content page that hides the navigation bar and back button on creation and exposes
 * BindingContext as Context. Dispose suppresses finalization and forces a garbage collection.
 * OnCloseAction and ContentBackup are stored but not read here.
 */
using System;
using Matrix.Shared.Interfaces;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class DisposableContent : ContentPage, IDisposable, IView
    {
        /// <summary>
        /// Context is an alias for BindingContext, so setting either changes both.
        /// </summary>
        public object Context
        {
            get => BindingContext;
            set => BindingContext = value;
        }

        public Action OnCloseAction { get; set; }
        public object ContentBackup { get; set; }

        public DisposableContent()
        {
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Each call forces a collection of all generations.
        /// </summary>
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
            GC.Collect();
        }
    }
}
