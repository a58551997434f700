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
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Matrix.Tests
{
    /// <summary>
    /// The tests of this assembly (its [Fact]): each runs as a person uses the app, on the app's main thread, where the platform
    /// delivers a person's input and the app's awaits come back. A test never blocks that thread: it awaits.
    /// </summary>
    [XunitTestCaseDiscoverer("Matrix.Tests.LeavesTheAppAsFound", "Matrix.Tests")]
    public sealed class FactAttribute : Xunit.FactAttribute { }

    public sealed class LeavesTheAppAsFound : FactDiscoverer
    {
        public LeavesTheAppAsFound(IMessageSink diagnosticMessageSink) : base(diagnosticMessageSink) { }

        protected override IXunitTestCase CreateTestCase(ITestFrameworkDiscoveryOptions discoveryOptions, ITestMethod testMethod, IAttributeInfo factAttribute) =>
            new OnMainThread(DiagnosticMessageSink, discoveryOptions.MethodDisplayOrDefault(), discoveryOptions.MethodDisplayOptionsOrDefault(), testMethod);

        /// <summary>Runs the work on the app's main thread, as the platform runs a person's input: the task ends when the work has.</summary>
        internal static Task Run(Func<Task> work)
        {
            var done = new TaskCompletionSource<bool>();
            MatrixHost.Program.OnMainThread(async () =>
            {
                try { await work(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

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

        /// <summary>
        /// A test on the main thread. On the shared app it begins once the work an earlier test started in the app has ended (a user
        /// change under its loading popup, a navigation), with the shared app the current application; and leaves the app as it
        /// found it: once its own work has ended, the popups and pages it opened are closed, as a person goes back to the page the
        /// test began on.
        /// </summary>
        public sealed class OnMainThread : XunitTestCase
        {
            [Obsolete("Called by the de-serializer", true)]
            public OnMainThread() { }

            public OnMainThread(IMessageSink diagnosticMessageSink, TestMethodDisplay defaultMethodDisplay, TestMethodDisplayOptions defaultMethodDisplayOptions, ITestMethod testMethod)
                : base(diagnosticMessageSink, defaultMethodDisplay, defaultMethodDisplayOptions, testMethod) { }

            public override async Task<RunSummary> RunAsync(IMessageSink diagnosticMessageSink, IMessageBus messageBus, object[] constructorArguments, ExceptionAggregator aggregator, CancellationTokenSource cancellationTokenSource)
            {
                RunSummary summary = null;
                await Run(async () =>
                {
                    Page[] pages = { };
                    Rg.Plugins.Popup.Pages.PopupPage[] popups = { };
                    if (SharedApp is App before)
                    {
                        Application.Current = before;
                        await AppWorkEnded();
                        pages = before.MainPage.Navigation.NavigationStack.ToArray();
                        popups = PopupNavigation.Instance.PopupStack.ToArray();
                    }
                    summary = await base.RunAsync(diagnosticMessageSink, messageBus, constructorArguments, aggregator, cancellationTokenSource);
                    if (SharedApp is not App app) return;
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
                });
                return summary;
            }
        }
    }
}
