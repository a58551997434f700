/*
 * Supplies the constructor of the import popup page, which builds its XAML-defined layout.
 */
using Matrix.Shared.Interfaces;
using PCLStorage;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class ImportPopup : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        public ImportPopup()
        {
            // Named XAML elements on this page stay null until this call runs.
            InitializeComponent();
        }
    }
}
