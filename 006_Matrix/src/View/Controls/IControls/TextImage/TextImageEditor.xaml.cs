/*
 * A popup page, built from compiled XAML, that stores an untyped Context object and a close
 * callback as the IView members.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;

namespace Matrix.View.Controls.IControls.TextImage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextImageEditor : PopupPage, IView
    {
        public TextImageEditor()
        {
            // Loads the controls declared in the page's XAML; they are not available until this
            // call has run.
            InitializeComponent();
        }
        public object Context { get; set; }
        public Action OnCloseAction { get; set; }
	}
}
