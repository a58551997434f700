// Stand-in for the Xamarin.Forms platform (UWP head): the platform of an application shows its main page, the modal pages over it
// and the current page of each navigation page in them. A page appears after the main thread's current work if still on the screen, and disappears when it leaves
// it, and its views get their renderers as it comes on it and lose them as it leaves for good (Renderers.cs); a page coming on
// the screen is laid out to the window's bounds, and the layouts whose children's measure changed are laid out again then and
// after the main thread's current work (LayoutCycle); the views of a popup opened over them get their renderers as a page's do
// (OpenPopup); the alerts and action sheets of a shown page are printed and answered on the main thread as a person dismissing
// them would (the cancel button, else the first), unless a test answers them itself (AnswerAlert).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.UWP
{
    public partial class Platform : INavigation
    {
        /// <summary>Set by a test to answer the alerts itself: from the title, the message and the buttons, the button pressed.</summary>
        public static Func<string, string, IReadOnlyList<string>, string> AnswerAlert { get; set; }

        readonly Application application;
        readonly List<Page> modalStack = new List<Page>();
        List<Page> shown = new List<Page>();

        static Platform()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Platform), Page.AlertSignalName, (page, alert) => Device.BeginInvokeOnMainThread(() =>
                alert.SetResult(Answer(alert.Title, alert.Message, new[] { alert.Accept, alert.Cancel }, alert.Cancel) is string pressed && pressed == alert.Accept)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Platform), Page.ActionSheetSignalName, (page, sheet) => Device.BeginInvokeOnMainThread(() =>
                sheet.SetResult(Answer(sheet.Title, null, (sheet.Buttons ?? new string[0]).Append(sheet.Destruction).Append(sheet.Cancel), sheet.Cancel))));
        }

        /// <summary>The application's pages are shown from now on: its modal pages are pushed here.</summary>
        internal Platform(Application application)
        {
            this.application = application;
            application.NavigationProxy.Inner = this;
            application.PropertyChanged += OnPropertyChanged;
            Update();
        }

        static string Answer(string title, string message, IEnumerable<string> buttons, string cancel)
        {
            var shownButtons = buttons.Where(button => button != null).ToList();
            var pressed = AnswerAlert != null ? AnswerAlert(title, message, shownButtons) : cancel ?? shownButtons.FirstOrDefault();
            Console.WriteLine($"{title}{(message == null ? "" : ": " + message)} [{string.Join("] [", shownButtons)}] -> {pressed}");
            return pressed;
        }

        // A new main page takes the place of every page on the screen, modal ones too.
        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is Application && e.PropertyName == nameof(Application.MainPage))
                lock (modalStack) modalStack.Clear();
            else if (e.PropertyName != nameof(NavigationPage.CurrentPage))
                return;
            Update();
        }

        /// <summary>
        /// The pages on the screen are the top modal page (else the main page) and the current page of each container in it: those that
        /// left it disappear, those that came on it appear.
        /// </summary>
        void Update()
        {
            lock (modalStack)
            {
                var now = new List<Page>();
                for (var page = modalStack.LastOrDefault() ?? application.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                    now.Add(page);
                var gone = shown.Except(now).Reverse().ToList();
                var come = now.Except(shown).ToList();
                shown = now;
                foreach (var page in gone)
                {
                    page.PropertyChanged -= OnPropertyChanged;
                    Hide(page);
                    page.SendDisappearing();
                    // A modal page popped, or a main page replaced, has left for good.
                    if (page.Parent == null || page.Parent is Application && page != application.MainPage && !modalStack.Contains(page))
                        LetGo(page);
                }
                foreach (var page in come)
                {
                    page.PropertyChanged += OnPropertyChanged;
                    Show(page);
                    var window = Windows.UI.Xaml.Window.Current.Bounds;
                    page.Layout(new Rectangle(window.X, window.Y, window.Width, window.Height));
                }
                LayoutCycle.Run();
                // As a page is loaded into the window, after the main thread's current work: one that left the screen before then, or
                // that another's appearing took off it, neither appears nor (never having appeared) disappears.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var page in come)
                        if (shown.Contains(page)) page.SendAppearing();
                });
            }
        }

        /// <summary>A page comes on the screen: its views get their renderers, and the views added to it or removed from it later gain or lose theirs.</summary>
        static void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            page.DescendantAdded += OnDescendantAdded;
            page.DescendantRemoved += OnDescendantRemoved;
            Render(page);
        }

        static void Hide(Page page)
        {
            page.DescendantAdded -= OnDescendantAdded;
            page.DescendantRemoved -= OnDescendantRemoved;
        }

        /// <summary>
        /// A popup opened over the pages (the popup library's platform part, as Rg.Plugins.Popup's): its views get their renderers as a
        /// page's do. Its appearing is the popup library's; it is not laid out.
        /// </summary>
        public static void OpenPopup(Page popup) => Show(popup);

        /// <summary>A popup closed has left the screen for good: its renderers go.</summary>
        public static void ClosePopup(Page popup)
        {
            Hide(popup);
            LetGo(popup);
        }

        public IReadOnlyList<Page> ModalStack
        {
            get { lock (modalStack) return modalStack.ToList(); }
        }

        // Pages are pushed on a navigation page: the platform holds none of its own.
        public IReadOnlyList<Page> NavigationStack => new Page[0];

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        public Task PushModalAsync(Page page, bool animated)
        {
            lock (modalStack) modalStack.Add(page);
            Update();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            Page page;
            lock (modalStack)
            {
                page = modalStack.Last();
                modalStack.Remove(page);
            }
            Update();
            return Task.FromResult(page);
        }

        public Task PushAsync(Page page) => throw NotOnANavigationPage();
        public Task PushAsync(Page page, bool animated) => throw NotOnANavigationPage();
        public Task<Page> PopAsync() => throw NotOnANavigationPage();
        public Task<Page> PopAsync(bool animated) => throw NotOnANavigationPage();
        public Task PopToRootAsync() => throw NotOnANavigationPage();
        public Task PopToRootAsync(bool animated) => throw NotOnANavigationPage();
        public void InsertPageBefore(Page page, Page before) => throw NotOnANavigationPage();
        public void RemovePage(Page page) => throw NotOnANavigationPage();

        static InvalidOperationException NotOnANavigationPage() =>
            new InvalidOperationException("Pages are pushed, popped, inserted and removed on a NavigationPage.");
    }

    /// <summary>
    /// The platform's layout cycle: Forms asks it to lay out again a layout whose children's measure changed. The layouts asked for
    /// are laid out together once, as a page comes on the screen and after the main thread's current work, as a frame would; not
    /// while a layout runs.
    /// </summary>
    class LayoutCycle : IPlatformInvalidate
    {
        static Layout asked;
        static int running, queued;

        public void Invalidate(VisualElement element)
        {
            asked = element as Layout ?? asked;
            if (Interlocked.Exchange(ref queued, 1) == 0)
                Device.BeginInvokeOnMainThread(() => { queued = 0; Run(); });
        }

        internal static void Run()
        {
            if (!(asked is Layout layout) || Interlocked.Exchange(ref running, 1) == 1) return;
            // A layout whose list the app changes meanwhile from another thread stops; the next one lays out the rest.
            try { layout.ResolveLayoutChanges(); }
            catch (InvalidOperationException) { }
            finally { running = 0; }
        }
    }
}
