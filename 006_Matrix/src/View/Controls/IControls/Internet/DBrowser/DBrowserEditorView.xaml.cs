/*
 * Popup page whose IView Context is just its BindingContext, so a DBrowserViewModel set there
 * reaches the XAML bindings and the tap handler.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Interfaces;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.Internet.DBrowser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DBrowserEditorView : PopupPage , IView
    {
        public object Context 
        {
            get => BindingContext;
            set => BindingContext = value;
        }
        public Action OnCloseAction { get; set; }

        public DBrowserEditorView()
        {
            InitializeComponent();


        }

        private void EditHomePageButton_Tapped(object sender, EventArgs e)
        {
            // The pattern test skips the body when the context is null or not a DBrowserViewModel.
            if(BindingContext is DBrowserViewModel model)
            {
                 
            }
        }

    }
}
