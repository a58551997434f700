/*
 * A popup page whose layout comes from compiled XAML, exposing a settable context object and close
 * callback through a shared view interface.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.DDocs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DDocsEditor : PopupPage, Shared.Interfaces.IView
    {
        public object Context { get; set; }

        public Action OnCloseAction { get; set; }

        public DDocsEditor()
        {
            // Loads the XAML-defined layout; named elements from the markup are unavailable until
            // this runs.
            InitializeComponent();
        }
    }
}
