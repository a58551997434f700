using FFImageLoading;
using Matrix.Model;
using Matrix.Services;
using Matrix.View.Popup.Server;
using Matrix.Services.Robot;
using Matrix.Shared.Interfaces;
using Matrix.Util;
using Plugin.FilePicker;
using RestSharp;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Syncfusion.SfListView.XForms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPopup : PopupPage, IView
    {
        /// <summary>
        /// Popup page whose layout comes from compiled XAML; it is also an IView.
        /// </summary>
        public SettingsPopup()
        {
            // Must run first: it builds the XAML-defined controls, so named elements stay null
            // until it completes.
            InitializeComponent();
        }
    }
}
