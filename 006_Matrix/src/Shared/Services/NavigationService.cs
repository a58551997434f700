/*
 * Manages the app's page stack on the current main page's Xamarin.Forms navigation, plus popups
 * from the community toolkit and Rg.Plugins.Popup. NavigateTo runs one call at a time under a
 * static semaphore. It moves an existing page of the requested type, and optional ClassId, to the
 * top, or builds a new one from the factory. It also counts PlayerPlayStructure visits after a
 * GridEditorView to decide when to tear that editor down. Removal helpers run DisposePage before
 * taking pages off the stack, and ClearNavigationHistory trims the stack to its first and last
 * page before forcing a garbage collection.
 */
using FFImageLoading;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Editor;
using Matrix.View.Player;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SharpCompress;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Platform;

namespace Matrix.Shared.Services
{
    internal partial class NavigationService : INavigationService
    {
        /// <summary>
        /// Guards only the Rg popup push against re-entry; it is a plain flag, not a lock.
        /// </summary>
        private bool isBusy { get; set; }
        /// <summary>
        /// Static with a count of one, so NavigateTo and ClearNavigationHistory never overlap, even
        /// across instances of the service.
        /// </summary>
        private static readonly SemaphoreSlim _navigationSemaphore =
            new SemaphoreSlim(1, 1);
        /// <summary>
        /// Page types popped by checkPagesToNonCache when they are on top of the stack as another
        /// page is pushed.
        /// </summary>
        private List<Type> typesToNotKeepCached = new List<Type> {
            typeof(ChooseUserView),
            typeof(GridsView),
            typeof(StructureSetsView),
        };
        public int MaxTotalPages { get; set; } = 70; // Maximum number of pages to keep in navigation stack
        public int MaxPlayerPlayStructurePages { get; set; } = 50; // Maximum number of PlayerPlayStructure pages
        /// <summary>
        /// Counts PlayerPlayStructure navigations since the last GridEditorView navigation; only
        /// used while gridEditorViewLoaded is true.
        /// </summary>
        private int playerPlayStructurePagesSinceGridEditor;
        private bool gridEditorViewLoaded;
        public NavigationService()
        {
        }
        public async Task<object> ShowPopupAsync<TPopup>(TPopup popup) where TPopup : Popup
        {
            return await Application.Current.MainPage.Navigation.ShowPopupAsync(popup);
        }
        /// <summary>
        /// Returns null without pushing when another push is still in flight; otherwise returns the
        /// popup after it has been pushed.
        /// </summary>
        public async Task<object> ShowRGPopupAsync<TPopup>(TPopup popup) where TPopup : PopupPage
        {
            if (isBusy)
                return null;

            isBusy = true;
            try
            {
                await PopupNavigation.Instance.PushAsync(popup);
            }
            finally
            {
                isBusy = false;
            }
            return popup;
        }
        public async Task<object> ShowRGPopupAsync(string rgPopupName, object context)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Resolves the popup type by name in the executing assembly, so only popups defined in
            // this assembly can be created this way.
            PopupPage popup = (PopupPage)Activator.CreateInstance(assembly.GetType(rgPopupName.ToContext<string>()));
            popup.BindingContext = context;
            // The popup is returned even when the inner call skipped the push because isBusy was
            // set.
            await ShowRGPopupAsync(popup);
            return popup;
        }
        public async Task PopRGPopupAsync()
        {
            try
            {
                // Pops without animation; any exception is caught and discarded.
                await PopupNavigation.Instance.PopAsync(false);
            }
            catch (Exception ex)
            { }
        }

        public async Task PushModalAsync<TPage>() where TPage : Page
        {

        }

        /// <summary>
        /// Pops the top page without animation and returns that task; a synchronous exception
        /// yields a completed task instead.
        /// </summary>
        public Task PopAsync()
        {
            try
            {
                return Application.Current.MainPage.Navigation.PopAsync(false);
            }
            catch (Exception ex)
            { }
            return Task.CompletedTask;

        }

        public void GoToMainFlow()
        {
            // Replaces the whole root, so the old stack is dropped rather than popped page by
            // page.
            Application.Current.MainPage = new NavigationPage(new Matrix.View.Editor.AuthenticationPage());
        }
        public async Task NavigateTo<TView>(Func<TView> pageFactory, string id = null) where TView : Page
        {
            await _navigationSemaphore.WaitAsync();
            try
            {
                var navigation = Application.Current.MainPage.Navigation;
                var pageType = typeof(TView);
                bool isBeingReused = false;
                Page targetPage;
                // With an id, only a page of the same type whose ClassId equals the id is reused;
                // without one, the first page of that type in the stack is reused.
                if (id != null)
                {
                    targetPage = navigation.NavigationStack
                    .FirstOrDefault(p => p.GetType() == pageType && p.ClassId == id);
                }
                else
                {
                    targetPage = navigation.NavigationStack
                   .FirstOrDefault(p => p.GetType() == pageType);
                }
                
                if (targetPage != null)
                {
                    isBeingReused = true;

                    // The reused page is taken out here and pushed again at the end, which moves
                    // it to the top instead of creating a duplicate.
                    navigation.RemovePage(targetPage);
                    // Remove from current position in navigation stack
                }
                else
                {
                    // Create a new instance
                    targetPage = pageFactory();
                    // Stores the id on the new page so later calls can find it by ClassId.
                    targetPage.ClassId = id;
                }

                // Handle special case for GridEditorView and PlayerPlayStructure
                if (pageType == typeof(GridEditorView))
                {
                    gridEditorViewLoaded = true;
                    // The counter resets on every GridEditorView navigation, whether the page is
                    // new or reused.
                    playerPlayStructurePagesSinceGridEditor = 0; // Reset the counter
                }
                else if (pageType == typeof(PlayerPlayStructure) && gridEditorViewLoaded)
                {
                    // Example: GridEditorView, then three PlayerPlayStructure navigations; the
                    // third brings the count to 3 and removes the editor, after which counting
                    // stops until the editor is loaded again.
                    playerPlayStructurePagesSinceGridEditor++;

                    // Check if we need to remove and recreate the GridEditorView
                    if (playerPlayStructurePagesSinceGridEditor == 3)
                    {
                        await removeAndDisposeGridEditorView();
                        gridEditorViewLoaded = false;
                        playerPlayStructurePagesSinceGridEditor = 0;
                    }
                }
                if (isBeingReused)
                {
                    // Runs after any GridEditorView removal and before the push, so the reused
                    // player resets its state while it is off the stack.
                    await HandleReuseOfPage(targetPage); // Custom logic for page reuse
                }

                // Runs after the target was removed, so it inspects whatever is now on top.
                await checkPagesToNonCache();

                // Push the target page onto the stack
                await navigation.PushAsync(targetPage, false);
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }
        /// <summary>
        /// Only PlayerPlayStructure has reuse handling; other page types are pushed back unchanged.
        /// </summary>
        private async Task HandleReuseOfPage(Page targetPage)
        {
            // Reset state for pages like PlayerPlayStructure
            if (targetPage is PlayerPlayStructure playerPage)
            {
                await playerPage.OnPageReuse();
            }
        }
        private async Task removeAndDisposeGridEditorView()
        {
            var navigation = Application.Current.MainPage.Navigation;
            // Only the first GridEditorView in the stack is handled.
            var gridEditorViewPage = navigation.NavigationStack
                .FirstOrDefault(p => p.GetType() == typeof(GridEditorView));

            if (gridEditorViewPage == null)
                return; // GridEditorView is not in the navigation stack

            // Remove and dispose GridEditorView
            navigation.RemovePage(gridEditorViewPage);
            // The editor is removed, pushed back on top and then popped, which leaves it off the
            // stack. Its disposal runs on a background task that is not awaited, so it may still
            // be running when the pop completes.
            await navigation.PushAsync(gridEditorViewPage);
            Task.Run(async()=>
            {
                await DisposePage(gridEditorViewPage);
            });
            await navigation.PopAsync();
        }
        /// <summary>
        /// Only the first matching type branch runs, but an IDisposable binding context is disposed
        /// for every page type.
        /// </summary>
        private async Task DisposePage(Page page)
        {
            if (page == null)
                return;

            if (page is GridEditorView gridEditorView)
            {
                await gridEditorView.DisposePage();
            }
            else if (page is PlayerPlayStructure playerPlayStructure)
            {
                playerPlayStructure.Dispose();
            }
            else if (page is DisposableContent disposePage)
            {
                disposePage.Dispose();
            }
            if (page.BindingContext is IDisposable disposableBindingContext)
            {
                disposableBindingContext.Dispose();
            }
            // Clearing the binding context is posted to the main thread, so it happens after this
            // method returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                page.BindingContext = null;
            });
            GC.SuppressFinalize(this);
            GC.Collect();
        }

        public async Task RemovePageFromStack<TView>(string id = null) where TView : Page
        {
            await removePageFromStack(typeof(TView), id);
        }
        /// <summary>
        /// Besides removing the matching pages, clears the static GridEditorView.PrevGridID when it
        /// refers to the deleted id.
        /// </summary>
        public async Task HandleGridDeleted<TView>(string id = null) where TView : Page
        {
            await removePageFromStack(typeof(TView), id);
            if (GridEditorView.PrevGridID == id)
                GridEditorView.PrevGridID = null;
        }
        private async Task removePageFromStack(Type pageType, string id = null)
        {
            var navigation = Application.Current.MainPage.Navigation;
            List<Page> existingPages;
            // A null id removes every page of the type; a given id removes only pages with that
            // ClassId.
            if (id != null)
            {
                existingPages = navigation.NavigationStack
                .Where(p => p.GetType() == pageType && p.ClassId == id).ToList();
            }
            else
            {
                existingPages = navigation.NavigationStack
                .Where(p => p.GetType() == pageType).ToList();
            }
            foreach (var page in existingPages)
            {
                // Each page is disposed first and removed from the stack afterwards.
                await DisposePage(page);
                navigation.RemovePage(page);
            }

        }

        private async Task checkPagesToNonCache()
        {
            var navigation = Application.Current.MainPage.Navigation;
            if (!navigation.NavigationStack.Any())
                return;
            // Only the top page is checked, so a listed type lower in the stack stays cached.
            var lastPageType = navigation.NavigationStack.Last().GetType();
            if (shouldNotRemainCached(lastPageType))
            {
                // Pops without animation, so the page pushed next replaces the listed page instead
                // of stacking on top of it.
                await navigation.PopAsync(false);
            }
        }
        private bool shouldNotRemainCached(Type pageType)
        {
            return typesToNotKeepCached.Contains(pageType);
        }
        /// <summary>
        /// Trims the whole stack first and then the PlayerPlayStructure count. Example: with
        /// MaxTotalPages at 70 and 70 pages on the stack, the loop removes one page, leaving 69.
        /// </summary>
        private async Task EnsurePageLimitsPolicies(Type pageType)
        {
            // Check for overall navigation stack size
            while (GetTotalPageCount() >= MaxTotalPages)
            {
                await RemoveOldestPage();
            }

            // Check for specific page type limits (PlayerPlayStructure)
            if (pageType == typeof(PlayerPlayStructure) &&
                GetPageCountOfType(pageType) >= MaxPlayerPlayStructurePages)
            {
                // Only one PlayerPlayStructure page is removed per call, followed by clearing
                // FFImageLoading's memory cache.
                await RemoveOldestPageOfType(pageType);
                ImageService.Instance.InvalidateMemoryCache();

            }
        }

        private int GetTotalPageCount()
        {
            return Application.Current.MainPage.Navigation.NavigationStack.Count;
        }

        private int GetPageCountOfType(Type pageType)
        {
            return Application.Current.MainPage.Navigation.NavigationStack
                .Count(p => p.GetType() == pageType);
        }

        private async Task RemoveOldestPage()
        {
            var navigation = Application.Current.MainPage.Navigation;
            if (navigation.NavigationStack.Count > 0)
            {
                // The oldest page is the stack's root at index 0.
                var pageToRemove = navigation.NavigationStack.First();
                await DisposePage(pageToRemove);
                navigation.RemovePage(pageToRemove);
            }
        }

        private async Task RemoveOldestPageOfType(Type pageType)
        {
            var navigation = Application.Current.MainPage.Navigation;
            var pagesOfType = navigation.NavigationStack
                .Where(p => p.GetType() == pageType).ToList();

            if (pagesOfType.Count > 0)
            {
                // Pages are listed bottom to top, so this is the lowest instance of the type.
                var pageToRemove = pagesOfType.First();
                await DisposePage(pageToRemove);
                navigation.RemovePage(pageToRemove);
            }
        }
        /// <summary>
        /// Pushes without animation and returns the page cast to IView; if the push throws, a
        /// completed Task object is returned instead.
        /// </summary>
        private async Task<Object> executePush<TView>(TView pageToPush) where TView : Page
        {

            try
            {
                await Application.Current.MainPage.Navigation.PushAsync(pageToPush, false);
                return (IView)pageToPush;
            }
            catch (Exception ex)
            { }
            return Task.CompletedTask;
        }

        public async Task ClearNavigationHistory()
        {
            await _navigationSemaphore.WaitAsync();
            try
            {
                var navigation = Application.Current.MainPage.Navigation;
                // On a one-page stack, the first and last page are the same, so nothing is
                // removed.
                var currentPage = navigation.NavigationStack.LastOrDefault();
                var initialPage = navigation.NavigationStack.FirstOrDefault();

                // Ensure the stack is not empty and remove all pages except the initial and current
                for (int i = navigation.NavigationStack.Count - 1; i >= 0; i--)
                {
                    // Walking from the top down keeps the index valid: removing index i only
                    // shifts entries above it, and those were already visited. Example: [A,B,C,D]
                    // keeps A and D and removes C, then B.
                    var page = navigation.NavigationStack[i];

                    // Skip the initial and current pages
                    if (page != currentPage && page != initialPage)
                    {
                        // The page is removed from the stack, on the main thread as this method runs
                        // on a worker task, before it is disposed.
                        await Device.InvokeOnMainThreadAsync(() => navigation.RemovePage(page)); // Remove the page
                        // Disposal comes after removal here, the reverse of removePageFromStack.
                        await DisposePage(page); // Dispose of the page
                    }
                }
                // Drops FFImageLoading's cached images so the memory held by the removed pages can
                // be reclaimed.
                ImageService.Instance.InvalidateMemoryCache();
                // Force garbage collection to aggressively free up memory
                GC.Collect();
                // Blocks until pending finalizers finish, while the semaphore is still held.
                GC.WaitForPendingFinalizers();
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }
    }
}
