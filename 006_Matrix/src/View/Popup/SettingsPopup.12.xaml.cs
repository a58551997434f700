using Matrix.Model;
using Matrix.PCLStorageHelper;
using Matrix.Properties;
using Matrix.Resources;
using Matrix.Services;
using Matrix.Services.Conversion;
using Matrix.Services.Local;
using Matrix.Services.Parsers;
using Matrix.Services.Persistence;
using Matrix.Shared.Interfaces;
using Matrix.View.Control.Command;
using Matrix.View.Control.MVVM;
using Matrix.View.Dialog;
using Matrix.ViewModel;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.Licensing;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DatabaseManager = Matrix.Services.Persistence.DatabaseManager;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPopup : PopupPage, IView
    {
        /// <summary>
        /// Parameterless constructor, so the popup can be created directly and pushed through the
        /// Rg.Plugins.Popup navigation stack.
        /// </summary>
        public SettingsPopup()
        {
            // Builds the controls from the compiled markup; any member using named elements must
            // run after this call.
            InitializeComponent();
        }
    }
}
