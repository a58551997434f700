/*
 * A XAML view that previews one SMS, with an SmsPreviewViewModel as its BindingContext. When that
 * context is assigned, the view attaches to the view model's helper through the AssociatedItemsSet
 * event. Dispose detaches that handler and then disposes the view model, so binding and disposal
 * bracket the view's life.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.Phone.Messages.SmsPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Description("it-IT", "Visualizza l'anteprima di un SMS.")]
    [Description("us-US", "Shows an SMS preview")]
    [EditorIControl(typeof(SmsPreviewEditorView), typeof(SmsPreviewConfiguration), typeof(SmsPreviewViewModel), orderingIndex: 1)]
    public partial class SmsPreview : ContentView, IControl, IDisposable
    {
        public string Binder { get; set; }
        public string Binder1 { get; set; }
        public string Binder2 { get; set; }
        public string Binder3 { get; set; }
        public string Binder4 { get; set; }
        public object Value { get; set; }
        public object ControlImage { get; set; }
        public object Context { get; set; }

        #region Class lifecycle methods
        public SmsPreview()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is SmsPreviewViewModel smsPreviewViewModel)
            {
                // This line requires CurrentIControlHelper to be set before the context is
                // assigned, unlike Dispose, which checks it for null.
                smsPreviewViewModel.CurrentIControlHelper.AssociatedItemsSet += CurrentIControlHelper_AssociatedItemsSet;
            }
        }

        private void CurrentIControlHelper_AssociatedItemsSet(object sender, IEnumerable<int> e)
        {
            
        }

        public void Dispose()
        {
            if (BindingContext is SmsPreviewViewModel viewModel)
            {
                if (viewModel.CurrentIControlHelper != null)
                {
                    // Detaching removes the helper's reference to this view before the view model
                    // is disposed.
                    viewModel.CurrentIControlHelper.AssociatedItemsSet -= CurrentIControlHelper_AssociatedItemsSet;
                }
                viewModel.Dispose();
                viewModel = null;
            }

        }

        void IControl.Focus()
        {
        }
        #endregion Class lifecycle methods
    }
}
