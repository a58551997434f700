/*
 * Popup page whose IView Context property reads and writes the page's BindingContext, and which
 * also holds a settable close callback.
 */
using Matrix.Shared.Interfaces;

using Rg.Plugins.Popup.Pages;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Speak
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpeakEditorView : PopupPage, IView
    {
        public Action OnCloseAction { get; set; }

        public SpeakEditorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting Context replaces BindingContext, so the XAML bindings re-evaluate against the
        /// new object.
        /// </summary>
        public object Context { get => BindingContext; set => BindingContext = value; }
    }
}
