// Stand-in for Xamarin.Essentials: no dispatcher without a window, so the calling thread is the main thread.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => action();

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => funcTask();
    }
}
