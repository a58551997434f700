/*
 * Navigation helpers that work in two ways. Shell routing builds each route from a view model's
 * type name through GoToAsync. Stack navigation pops or pushes pages on the main page's Navigation
 * stack without animation.
 */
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
    partial class NavigationService
    {

        /// <summary>
        /// The "//" prefix makes the route absolute, replacing the Shell stack; e.g. HomeViewModel
        /// with "id=3" gives "//HomeViewModel?id=3".
        /// </summary>
        public Task InsertAsRoot<TViewModel>(string parameters = null) where TViewModel : BaseViewModel
        {
            return GoToAsync<TViewModel>("//", parameters);
        }

        public Task GoBackAsync(bool disableIsBackParameter = false)
        {
            // ".." goes back one page, and the isBack query value is handed to the page being
            // returned to.
            string route = "..?isBack=true";
            if (disableIsBackParameter)
                route = "..?isBack=false";

           return Shell.Current.GoToAsync(route, true);
        }

        public Task PushAsync<TViewModel>(string parameters = null) where TViewModel : BaseViewModel
        {
            // An empty prefix gives a relative route, so the page is pushed onto the current Shell
            // stack.
            return GoToAsync<TViewModel>("", parameters);
        }

        public async Task GoToAsync<TViewModel>(string routePrefix, string parameters) where TViewModel : BaseViewModel
        {
           // The route is the view model's type name, so a route must be registered under that
           // name.
           var route = $"{routePrefix}{typeof(TViewModel).Name}";
            if (!string.IsNullOrEmpty(parameters))
                route = $"{route}?{parameters}";

            await Shell.Current.GoToAsync(route);
        }

        public async Task NavigateTo<TView>() where TView : Page, new()
        {
            var navigationStack = Application.Current.MainPage.Navigation.NavigationStack;
            // Matches the exact type only, taking the occurrence nearest the root.
            var pageInStack = navigationStack.FirstOrDefault(p => p.GetType() == typeof(TView));

            if (pageInStack != null)
            {
                // Pops until the found page is on top; since it is in the stack, the loop ends.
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
        /// Starts a new navigation stack whose root is a new TView page.
        /// </summary>
        public Task SetNewRootPageAndNavigateAsync<TView>()
        {
            // Replaces the whole stack; TView must be a Page with a public parameterless
            // constructor.
            Application.Current.MainPage = new NavigationPage((Page)Activator.CreateInstance(typeof(TView)));
            return Task.CompletedTask;
        }
    }
}
