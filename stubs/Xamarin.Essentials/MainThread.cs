// Stand-in for Xamarin.Essentials: the main thread is the window's dispatcher, as on UWP.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Sends work to the window's dispatcher thread, running it at once when already there.
    /// </summary>
    public static class MainThread
    {
        static Windows.UI.Core.CoreDispatcher Dispatcher => Windows.UI.Xaml.Window.Current.Dispatcher;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Dispatcher.HasThreadAccess) action();
            else _ = Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () => action());
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            if (Dispatcher.HasThreadAccess) return funcTask();
            Task done = null;
            return Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () => done = funcTask()).AsTask().ContinueWith(run => run.IsFaulted ? run : done, TaskScheduler.Default).Unwrap();
        }
    }
}
