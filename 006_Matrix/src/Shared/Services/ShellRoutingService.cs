using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Matrix.Shared.ViewModels;
using Matrix.Shared;
using Xamarin.Forms;

using Matrix.Shared.Interfaces.Services;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using System.Linq;

namespace Matrix.Shared.Services
{
    public partial class ShellRoutingService : INavigationService
    {

        public Task InsertAsRoot<TViewModel>(string parameters = null) where TViewModel : BaseViewModel
        {
            // The "//" prefix makes the route absolute, so the target becomes the root and the
            // stack is reset.
            return GoToAsync<TViewModel>("//", parameters);
        }


        public async Task<object> ShowPopupAsync<TPopup>(TPopup popup)
            where TPopup : Xamarin.CommunityToolkit.UI.Views.Popup
        {
            return await ((NavigableElement)Application.Current.MainPage).Navigation.ShowPopupAsync(popup);
                      
        }

        public async Task PushModalAsync<TPage>() where TPage : Page
        {
           
        }

        public Task PopAsync()
        {
            return (Shell.Current).Navigation.PopAsync(true);
        }

        public Task GoBackAsync(bool disableIsBackParameter = false)
        {
            // The query value lets the page being returned to tell a back navigation apart from a
            // forward one.
            string route = "..?isBack=true";
            if (disableIsBackParameter)
                route = "..?isBack=false";

           return Shell.Current.GoToAsync(route, true);
        }

        public Task PushAsync<TViewModel>(string parameters = null) where TViewModel : BaseViewModel
        {
            return GoToAsync<TViewModel>("", parameters);
        }

        public async Task GoToAsync<TViewModel>(string routePrefix, string parameters) where TViewModel : BaseViewModel
        {
           // The route is the view model's type name, so each view model must be registered under
           // that exact name. For example, "//" plus LoginViewModel gives "//LoginViewModel".
           var route = $"{routePrefix}{typeof(TViewModel).Name}";
            // A null or empty parameters string adds no "?", so no query string is appended.
            if (!string.IsNullOrEmpty(parameters))
                route = $"{route}?{parameters}";

            await Shell.Current.GoToAsync(route);
        }

        public void GoToMainFlow()
        {
            // Replaces the whole main page, so the current navigation stack is dropped, not
            // popped.
            Application.Current.MainPage = new MatrixShell();
        }

        public async Task NavigateTo<TView>() where TView : Page, new()
        {
            var navigationStack = Application.Current.MainPage.Navigation.NavigationStack;
            var pageInStack = navigationStack.FirstOrDefault(p => p.GetType() == typeof(TView));

            if (pageInStack != null)
            {
                // Pops without animation until the matched page is on top. The match is the first
                // page of exactly that type from the bottom, so any pages of the same type above
                // it are also popped.
                while (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() != pageInStack)
                    await Application.Current.MainPage.Navigation.PopAsync(false);
            }
            else
            {
                var page = new TView();
                await Application.Current.MainPage.Navigation.PushAsync(page, false);
            }
        }

        /// <summary>
        /// Same unwind-or-push rule as the parameterless overload, but the page comes from
        /// pageFactory, which runs only when no page of type TView is on the stack. The id argument
        /// is not read here.
        /// </summary>
        public async Task NavigateTo<TView>(Func<TView> pageFactory, string id = null) where TView : Page
        {
            var navigationStack = Application.Current.MainPage.Navigation.NavigationStack;
            var pageType = typeof(TView);
            var pageInStack = navigationStack.FirstOrDefault(p => p.GetType() == pageType);

            if (pageInStack != null)
            {
                while (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() != pageInStack)
                    await Application.Current.MainPage.Navigation.PopAsync(false);
            }
            else
            {
                var page = pageFactory();
                await Application.Current.MainPage.Navigation.PushAsync(page, false);
            }
        }
    }
}
