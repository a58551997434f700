  using Rg.Plugins.Popup.Pages;
  using Rg.Plugins.Popup.Services;
  using Xamarin.Forms.Xaml;
  using Matrix.View.Helper;
  using Matrix.Services;
  using Matrix.Models.Data;
  using Matrix.Exceptions;
  using Matrix.Shared.Interfaces;
  using Views.Extensions;
  using Matrix.Database;
  
  namespace Matrix.View.Popup;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SettingsPopup : PopupPage, IView
{

}
