/*
 * Popup page that meets IView by passing Context through to its binding context and holding a
 * settable close callback.
 */
using Matrix.Shared.Interfaces;
using System;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridInteractionTestPopup : Rg.Plugins.Popup.Pages.PopupPage, IView {
        public Action OnCloseAction { get; set; }

        /// <summary>
        /// Setting Context replaces BindingContext, so the page's XAML bindings resolve against the
        /// new object.
        /// </summary>
        public object Context {
            get => BindingContext;
            set => BindingContext = value;
        }
    }
}
