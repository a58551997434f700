/*
 * Popup page built from its compiled XAML markup, exposing its binding context through Context and
 * holding a close callback that callers can set.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;

namespace Matrix.View.Controls.IControls.DTextInput
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DTextInputEditor : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        #region Properties
        public Action OnCloseAction { get; set; }
        /// <summary>
        /// Reads and writes pass straight through to BindingContext, so assigning Context rebinds
        /// the page's XAML bindings.
        /// </summary>
        public Object Context { get => BindingContext; set => BindingContext = value; }
        #endregion Properties

        #region Constructors
        public DTextInputEditor()
        {
            this.InitializeComponent();
        }
        #endregion Constructors
    }
}
