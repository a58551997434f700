using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.ViewModels;
using Matrix.View.Player;
using Matrix.View.Popup.WaitingPopups;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit.Sdk;

[assembly: Matrix.Tests.LeavesTheAppAsFound]

namespace Matrix.Tests
{
    /// <summary>
    /// Each test on the shared app begins once the work an earlier test started in the app has ended (a user change under its
    /// loading popup, a navigation), with the shared app the current application; and leaves the app as it found it: once its
    /// own work has ended, the popups and pages it opened are closed, as a person goes back to the page the test began on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class LeavesTheAppAsFound : BeforeAfterTestAttribute
    {
        static Page[] pages = { };
        static Rg.Plugins.Popup.Pages.PopupPage[] popups = { };

        static App SharedApp => HeadTests.SharedApp.IsValueCreated && HeadTests.SharedApp.Value.IsCompletedSuccessfully ? HeadTests.SharedApp.Value.Result : null;

        /// <summary>No loading popup, user change or navigation under way, for a quarter of a second.</summary>
        static async Task AppWorkEnded()
        {
            var semaphore = (SemaphoreSlim)typeof(App).Assembly.GetType("Matrix.Shared.Services.NavigationService")
                .GetField("_navigationSemaphore", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Func<bool> idle = () => !PopupNavigation.Instance.PopupStack.OfType<LoadingPopup>().Any() && AppViewModel.App.ChangeUserBrowserDataTask.IsCompleted
                && semaphore.CurrentCount == 1 && SettingsTests.Idle;
            for (int steady = 0, i = 0; steady < 5 && i < 600; i++, steady = idle() ? steady + 1 : 0)
                await Task.Delay(50);
        }

        public override void Before(MethodInfo test)
        {
            if (SharedApp is not App app) return;
            Application.Current = app;
            Task.Run(AppWorkEnded).Wait();
            pages = app.MainPage.Navigation.NavigationStack.ToArray();
            popups = PopupNavigation.Instance.PopupStack.ToArray();
        }

        public override void After(MethodInfo test)
        {
            if (SharedApp is not App app) return;
            Task.Run(async () =>
            {
                await AppWorkEnded();
                foreach (var popup in PopupNavigation.Instance.PopupStack.Except(popups).Reverse().ToList())
                    await PopupNavigation.Instance.RemovePageAsync(popup, false);
                var navigation = app.MainPage.Navigation;
                // The pages the test opened (the root stays), back to the page the test began on: those under the top one leave
                // unseen, the top one as a page does; then each is disposed as the app's navigation disposes the pages it drops.
                var opened = navigation.NavigationStack.Skip(1).Except(pages).ToList();
                var top = navigation.NavigationStack.Last();
                foreach (var page in opened.Where(page => page != top))
                    navigation.RemovePage(page);
                if (opened.Contains(top))
                {
                    // Leaving the player, as its toolbar does.
                    if (top is PlayerPlayStructure)
                        AppViewModel.App.IsPlayer = false;
                    await navigation.PopAsync(false);
                }
                var service = App.Container.Resolve<INavigationService>();
                foreach (var page in opened)
                    await (Task)service.GetType().GetMethod("DisposePage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { page });
                await AppWorkEnded();
            }).Wait();
        }
    }
}
