/*
 * Popup page that serves as the date control's editor and exposes its binding context through
 * IView.
 */
using Rg.Plugins.Popup.Animations;
using Matrix.Shared.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.DDate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DDateEditor : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        #region Constructor & Visual Components
        public DDateEditor()
        {
            InitializeComponent();
        }
        #endregion


        #region IView Interface Implementation

        /// <summary>
        /// Reads and writes the page's BindingContext directly, so the object a caller assigns
        /// becomes the binding source for the editor's XAML.
        /// </summary>
        public object Context
        {
            get => BindingContext; set => BindingContext = value;
        }

        #endregion

    }
}
