/*
 * Popup page implementing IView; its Context property reads and writes the page's BindingContext.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;

namespace Matrix.View.Plugins.PcControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RunBrowserEditorView : PopupPage, IView
    {
        public Action OnCloseAction { get; set; }
        public RunBrowserEditorView()
        {
            // Builds the page from its compiled XAML.
            InitializeComponent();
        }
        /// <summary>
        /// Setting Context replaces BindingContext, so the XAML bindings re-evaluate against the
        /// new object.
        /// </summary>
        public object Context
        {
            get { return BindingContext; }
            set { BindingContext = value; }
        }
    }
}
