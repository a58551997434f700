/*
 * Declares app navigation: pushing, popping and setting root pages by view model type with an
 * optional parameter string, route-based navigation and going back. It also shows Xamarin
 * Community Toolkit popups and Rg.Plugins popups, either by instance or by name with a context,
 * and manages the page stack by view type and an optional id.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Matrix.Shared.Interfaces.Services;

/// <summary>
/// Exposes Navigation service through an interface to ease the MVVM pattern.
/// </summary>
public interface INavigationService
{
    #region Navigation

    /// <summary>
    /// Navigation targets are named by view model type, which is constrained to
    /// ViewModels.BaseViewModel.
    /// </summary>
    Task PushAsync<TViewModel>(string parameters = null)
        where TViewModel : ViewModels.BaseViewModel;

    Task PopAsync();

    Task InsertAsRoot<TViewModel>(string parameters = null)
        where TViewModel : ViewModels.BaseViewModel;

    //Skipped already registered when trying to insert
    Task GoToAsync<TViewModel>(string routePrefix, string parameters)
        where TViewModel : ViewModels.BaseViewModel;

    Task GoBackAsync(bool disableIsBackParameter = false);

    Task<object> ShowPopupAsync<TPopup>(TPopup popup) where TPopup : Popup;

    Task<object> ShowRGPopupAsync<TPopup>(TPopup popup) where TPopup : PopupPage;

    Task<object> ShowRGPopupAsync(string rgPopupName, object context);

    Task PopRGPopupAsync();

    void GoToMainFlow();

    /// <summary>
    /// Takes a factory rather than a page, so the page is built only when the implementation
    /// invokes the factory.
    /// </summary>
    Task NavigateTo<TView>(Func<TView> pageFactory, string id = null) where TView : Page;

    Task RemovePageFromStack<TView>(string id = null) where TView : Page;
    Task ClearNavigationHistory();

    Task SetNewRootPageAndNavigateAsync<TView>();
    Task HandleGridDeleted<TView>(string id = null) where TView : Page;
    #endregion Navigation
}
