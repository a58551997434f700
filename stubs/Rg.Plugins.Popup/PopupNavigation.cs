// Stand-in for Rg.Plugins.Popup: PopupNavigation keeps the stack of open popups; each sits over the app, shown by the Forms platform,
// appears and animates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Exceptions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Exceptions
{
    public class RGPageInvalidException : Exception
    {
        public RGPageInvalidException(string message) : base(message) { }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
        Task<int> GetPositionInPopupStackAsync(PopupPage page);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : IPopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> stack = new List<PopupPage>();

        // Pushes and pops come from any thread here (no UI thread serializes them): the stack is changed under a lock.
        public IReadOnlyList<PopupPage> PopupStack { get { lock (stack) return stack.ToList(); } }

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (stack)
            {
                if (stack.Contains(page))
                    throw new RGPageInvalidException("The page has been pushed already. Pop or remove the page before to push it again");
                stack.Add(page);
                // The application's list of resource listeners takes the page: one change at a time.
                page.Parent = Application.Current;
            }
            animate = animate && page.Animation != null;
            if (animate) page.Animation.Preparing(page.Content, page);
            // As the library's platform part does, the Forms platform shows the page: its views get their renderers.
            Xamarin.Forms.Platform.UWP.Platform.OpenPopup(page);
            page.SendAppearing();
            if (animate) await page.Animation.Appearing(page.Content, page);
            page.OnAppearingAnimationEnd();
        }

        public Task PopAsync(bool animate = true) =>
            PopupStack.LastOrDefault() is PopupPage top ? RemovePageAsync(top, animate) : throw new IndexOutOfRangeException("No Page in PopupStack");

        public async Task PopAllAsync(bool animate = true)
        {
            var pages = PopupStack;
            if (pages.Count == 0) throw new IndexOutOfRangeException("No Page in PopupStack");
            await Task.WhenAll(pages.Select(p => RemovePageAsync(p, animate)));
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!PopupStack.Contains(page))
                throw new RGPageInvalidException("The page has not been pushed yet or has been removed already");
            animate = animate && page.Animation != null;
            page.OnDisappearingAnimationBegin();
            if (animate) await page.Animation.Disappearing(page.Content, page);
            lock (stack) stack.Remove(page);
            page.SendDisappearing();
            Xamarin.Forms.Platform.UWP.Platform.ClosePopup(page);
            if (animate) page.Animation.Disposing(page.Content, page);
            lock (stack) page.Parent = null;
        }

        public Task<int> GetPositionInPopupStackAsync(PopupPage page) => Task.FromResult(PopupStack.ToList().IndexOf(page));
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class PopupExtension
    {
        public static Task RemovePopupPageAsync(this INavigation sender, PopupPage page, bool animate = true) =>
            Services.PopupNavigation.Instance.RemovePageAsync(page, animate);
    }
}
