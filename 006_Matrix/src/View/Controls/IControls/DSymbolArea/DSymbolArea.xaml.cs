/*
 * Keeps a text entry focused and scrolls a horizontal row of symbols to its right end. The
 * constructor subscribes to the "SetFocus" message and to the entry's Unfocused event, and both
 * refocus the entry. Size changes and text changes both trigger scrolling. Dispose detaches these
 * handlers, removes bindings, and disposes the binding context when it is a DSymbolAreaViewModel.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;

namespace Matrix.View.Controls.IControls.DSymbolArea
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Description("it-IT", "")]
    [Description("us-US", "")]
    [EditorIControl(null, typeof(DSymbolAreaConfiguration), typeof(DSymbolAreaViewModel), 2)]
    public partial class DSymbolArea : ContentView, IControl, IDisposable, IPlayerIControl
    {
        /// <summary>
        /// Kept in a field so Dispose can detach this same delegate instance, since a newly built
        /// lambda would not match the one that was attached.
        /// </summary>
        private EventHandler _sizeChangedHandler;

        public DSymbolArea()
        {
            InitializeComponent();
            // InitAsync contains no await, so its subscriptions and first focus attempt finish
            // before the constructor continues.
            InitAsync();

            _sizeChangedHandler = new EventHandler(async (s, e) =>
            {
                ScrollSymbols();
            });

            SizeChanged += _sizeChangedHandler;
        }

        public async Task InitAsync()
        {
            MessagingCenter.Subscribe<PluginBase>(this, "SetFocus", (n) =>
            {
                FocusOnEntry();
            });

            TextInputEntry.Unfocused += TextInputEntry_Unfocused;

            FocusOnEntry();
        }
        /// <summary>
        /// Refocusing on every Unfocused event keeps keyboard input on the entry, unless the main
        /// page is busy.
        /// </summary>
        private void TextInputEntry_Unfocused(object sender, FocusEventArgs e)
        {
            FocusOnEntry();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            FocusOnEntry();
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ScrollSymbols();
        }

        private void TextInputEntry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
        private void ScrollSymbols()
        {
            // With no symbol children there is nothing to scroll to, so no main-thread work is
            // queued.
            if (SymbolStack.Children.LastOrDefault() == null)
                return;

            // Using Xamarin.Forms.Device.BeginInvokeOnMainThread
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Yielding and then waiting 100 ms gives layout time to update ContentSize after a
                // new symbol or a resize, so the scroll targets the new width.
                await Task.Yield();
                await Task.Delay(100);

                // Scroll to the right-most edge
                await SymbolScrollView.ScrollToAsync(SymbolScrollView.ContentSize.Width, 0d, true);
            });
        }

        #region IControl
        void IControl.Focus()
        {
        }

        private void FocusOnEntry()
        {
            // While the main page reports busy, focus is not taken, so the Unfocused handler does
            // not pull focus back during that time.
            if (Application.Current.MainPage.IsBusy) return;

            TextInputEntry.Focus();
        }
        #endregion

        public void Dispose()
        {
            TextInputEntry.TextChanged -= OnTextChanged;
            TextInputEntry.PropertyChanged -= TextInputEntry_PropertyChanged;
            TextInputEntry.Unfocused -= TextInputEntry_Unfocused;

            if (_sizeChangedHandler != null)
            {
                SizeChanged -= _sizeChangedHandler;
            }

            RemoveBinding(BackgroundColorProperty);
            TextInputEntry.RemoveBinding(BackgroundColorProperty);
            TextInputEntry.RemoveBinding(Entry.TextColorProperty);
            TextInputEntry.RemoveBinding(Entry.FontSizeProperty);
            TextInputEntry.RemoveBinding(Entry.FontFamilyProperty);
            SymbolStack.RemoveBinding(BindableLayout.ItemsSourceProperty);
            SymbolStack.RemoveBinding(BindableLayout.ItemsSourceProperty);
            MessagingCenter.Unsubscribe<PluginBase>(this, "SetFocus");

            // Only a DSymbolAreaViewModel context is disposed, and a null or other context is left
            // as is. Setting vm to null clears only the local variable.
            var vm = BindingContext as DSymbolAreaViewModel;
            if (vm != null)
            {
                vm.Dispose();
                vm = null;
            }
        }
    }
}
