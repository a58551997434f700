using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class ConfigureSensorsPopup : PopupPage, IView
    {
        /// <summary>
        /// Layout, triggers and save/cancel commands all live in the XAML; the popup's
        /// BindingContext drives mode triggers.
        /// </summary>
        /// <remarks>
        /// Pushed with its navigation parent (the grid-interaction test), which the app's popup
        /// navigation hands to the constructor, as popups pushed with a parent take it.
        /// </remarks>
        public ConfigureSensorsPopup(string navigationParent)
        {
            // Must run first: it builds the named elements the XAML triggers reference.
            InitializeComponent();
        }
    }
}
