using Matrix.Shared.Interfaces;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Key = Matrix.Shared.Enums.Key;
using Settings = Matrix.Resources.Settings;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPopup : PopupPage, IView
    {
    }
}
