using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;

using SkiaSharp.Views.Forms;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Matrix.Common;
using Matrix.Helpers;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels.Viewer;
using Matrix.View.Forms;
using Matrix.ViewModels.Viewer;
using Matrix.View.Common.Artwork;
using Matrix.View.Media;

using Debug = System.Diagnostics.Debug;
using SkiaSharp;
using Application = Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application;
using Matrix.AppResources;
using Matrix.View.Common;
using Matrix.ViewModels;
using Matrix.Shared.Constants;
using Path = System.IO.Path;
using MediaStore = Matrix.Xam.Gui.Core.MediaStore;
using Matrix.Library;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPopup : PopupPage, IView
    {
    }
}
