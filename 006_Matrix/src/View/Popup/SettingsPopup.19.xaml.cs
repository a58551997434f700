using Matrix.Shared.Data;
using Matrix.Shared.Debug;
using Matrix.Shared.Enums;
using Matrix.Shared.Events;
using Matrix.Shared.Events.EventArgs;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Text;
using Matrix.View.Base;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF = Xamarin.Forms;

namespace Matrix.View.Popup
{
    /// <summary>
    /// Represents a popup view presented to the user when the Settings button is pressed.
    /// </summary>
    public partial class SettingsPopup : PopupPage, IView
    {
    }
}
