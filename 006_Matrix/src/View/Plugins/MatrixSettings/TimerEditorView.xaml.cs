/*
 * Shows a popup page whose Context property reads and writes the page's BindingContext, and whose
 * close button dismisses the popup through the popup navigation stack.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.MatrixSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimerEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        private ExecutionPlugin entity;

        public TimerEditorView()
        {
            InitializeComponent();
        }
        public TimerEditorView(ExecutionPlugin entity)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting Context replaces BindingContext directly, so XAML bindings that rely on the
        /// page's context resolve against the new object.
        /// </summary>
        public object Context
        {
            get => BindingContext;
            set => BindingContext = value;
        }

        public Action OnCloseAction { get; set; }

        private async void ClosePopupButton_Clicked(object sender, EventArgs e)
        {
            // PopAsync(true) animates the removal of whichever popup is topmost on the stack,
            // which is not necessarily this page.
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
