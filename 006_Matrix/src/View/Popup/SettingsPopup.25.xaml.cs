using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Services;
using Matrix.Common;
using Matrix.Resources;
using Matrix.Shared;
using Matrix.Shared.Database.Model;
using Matrix.Shared.Interfaces;
using Matrix.Util;
using Matrix.View.Popup.Clear;
using Syncfusion.Licensing;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Button = Xamarin.Forms.Button;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Switch = Xamarin.Forms.Switch;

namespace Matrix.View.Popup;

/// <summary>
/// Compiled XAML is checked when the app is built, so markup errors fail the build instead of
/// surfacing when the popup first opens.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public class SettingsPopup : Rg.Plugins.Popup.Pages.PopupPage, IView
{
}
