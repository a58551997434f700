/*
 * Tracks whether a component has started and, purely by elapsed time, whether it is ready, and
 * lets callers await readiness within a bounded time. Setting MillMouseStarted to true starts a
 * one-shot 12.5 s timer. When the timer fires, MillMouseReady becomes true and completes the
 * shared TaskCompletionSource that waiters hold. Setting MillMouseStarted to false clears
 * readiness, swaps in a fresh completion source and drops the timer. WaitForMillMouseReady can
 * show a progress popup, gives an unstarted component 2 s to start, then waits on the completion
 * source until the expected ready moment, capped by a 15 s budget. All state is static and is
 * changed under lockObject.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix.View.Popup;
using Matrix.Shared.Interfaces.Services;
using System.Timers;

namespace Matrix.Shared.Utility
{
    public static class MillMouseStatusProvider
    {
        /// <summary>
        /// Delay after a start before the component is treated as ready; it also sets
        /// millMouseReadyExpectedTime.
        /// </summary>
        const int timerInterval = 12500;
        /// <summary>
        /// Overall budget in milliseconds, measured from the start of WaitForMillMouseReady, so the
        /// 2000 ms initial wait and the popup's display time count against it.
        /// </summary>
        const int maxWaitTime = 15000;
        const int initialWaitTime = 2000;

        static readonly object lockObject = new object();
        static bool millMouseReady;
        private static bool millMouseStarted;
        static System.Timers.Timer timer;

        /// <summary>
        /// Replaced when readiness is cleared, so tasks captured from an earlier instance stay
        /// pending and their callers fall back to their own timeout.
        /// </summary>
        static TaskCompletionSource<bool> millMouseReadyTCS = new TaskCompletionSource<bool>();

        static DateTime millMouseReadyExpectedTime;

        public static bool MillMouseReady
        {
            get => millMouseReady;
            private set
            {
                // lock is re-entrant, so this setter can run from MillMouseStarted's setter and
                // from timer_Elapsed, which already hold lockObject.
                lock (lockObject)
                {
                    millMouseReady = value;
                    if (millMouseReady)
                    {
                        // TrySetResult because an earlier true assignment may already have
                        // completed the source, where SetResult would throw.
                        millMouseReadyTCS.TrySetResult(true);
                    }
                    else
                    {
                        millMouseReadyTCS = new TaskCompletionSource<bool>();
                    }
                }
            }
        }

        public static bool MillMouseStarted
        {
            get => millMouseStarted;
            set
            {
                lock (lockObject)
                {
                    // Only real transitions act, so assigning true again while started does not
                    // restart the 12.5 s window.
                    if (millMouseStarted != value)
                    {
                        millMouseStarted = value;
                        if (millMouseStarted)
                        {
                            handleMillMouseStartedTrue();
                        }
                        else
                        {
                            handleMillMouseStartedFalse();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs under lockObject. Any previous timer is dropped first, so only one timer can mark
        /// readiness, and AutoReset false makes it fire once.
        /// </summary>
        static void handleMillMouseStartedTrue()
        {
            abortTimer();
            timer = new System.Timers.Timer(timerInterval);
            timer.Elapsed += timer_Elapsed;
            timer.AutoReset = false;
            timer.Start();

            // Example: a start at time T gives T + 12500 ms, so a waiter arriving 3000 ms later
            // has 9500 ms to wait.
            millMouseReadyExpectedTime = DateTime.UtcNow.AddMilliseconds(timerInterval);
        }

        static void handleMillMouseStartedFalse()
        {
            MillMouseReady = false;
            abortTimer();
        }

        /// <summary>
        /// Runs on a thread-pool thread. The checks ignore a firing from a timer that has since
        /// been replaced, or one that lands after a stop.
        /// </summary>
        static void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (lockObject)
            {
                if (!ReferenceEquals(sender, timer) || !millMouseStarted)
                {
                    return;
                }
                MillMouseReady = true;
                abortTimer();
            }
        }

        /// <summary>
        /// Unhooking the handler and nulling the field let timer_Elapsed treat a late callback from
        /// this instance as stale.
        /// </summary>
        static void abortTimer()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Elapsed -= timer_Elapsed;
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Returns false if no start appears within 2000 ms or the 15000 ms budget runs out. The
        /// popup is removed in finally on every return path.
        /// </summary>
        public static async Task<bool> WaitForMillMouseReady(bool useLoadingPopup = false)
        {
            DateTime startTime = DateTime.UtcNow;
            if (MillMouseReady)
            {
                return true;
            }

            INavigationService navigationService = null;
            CircularProgressBarPopup page = null;

            if (useLoadingPopup)
            {
                (navigationService, page) = await showLoadingPopupAsync();
            }

            try
            {
                // If the component is neither started nor ready after the 2000 ms grace period,
                // this returns false without waiting further.
                if (!MillMouseStarted)
                {
                    bool initialWaitSuccess = await WaitForInitialStartAsync();
                    if (!initialWaitSuccess)
                    {
                        return false;
                    }
                }

                return await WaitForReadyAsync(startTime, page);
            }
            finally
            {
                if (useLoadingPopup && navigationService != null)
                {
                    await navigationService.PopRGPopupAsync();
                }
            }
        }

        static async Task<(INavigationService, CircularProgressBarPopup)> showLoadingPopupAsync()
        {
            var navigationService = App.Container.Resolve<INavigationService>();
            var page = new CircularProgressBarPopup();
            await navigationService.ShowRGPopupAsync(page);
            return (navigationService, page);
        }

        /// <summary>
        /// True means started or already ready after the delay, not that readiness has been
        /// reached.
        /// </summary>
        static async Task<bool> WaitForInitialStartAsync()
        {
            await Task.Delay(initialWaitTime);
            lock (lockObject)
            {
                if (!MillMouseStarted && !MillMouseReady)
                {
                    return false;
                }
            }
            return true;
        }

        static async Task<bool> WaitForReadyAsync(DateTime startTime, CircularProgressBarPopup page)
        {
            // Example: after the 2000 ms initial wait, about 13000 ms of the budget remain.
            double currentWaitTime = (DateTime.UtcNow - startTime).TotalMilliseconds;
            double totalWaitTime = maxWaitTime - currentWaitTime; // Remaining wait time till maxWaitTime
            
            // if current time is greater than max wait time, return false
            if (totalWaitTime <= 0)
            {
                return false;
            }

            if (MillMouseReady)
            {
                return true;
            }

            Task<bool> waitTask;
            double waitTime;
            
            lock (lockObject)
            {
                if (MillMouseReady)
                {
                    return true;
                }

                // With 9500 ms to the expected moment and 13000 ms left, waitTime is 9500. If the
                // expected moment has passed but readiness is not yet set, the whole remaining
                // budget is used.
                waitTime = Math.Min((millMouseReadyExpectedTime - DateTime.UtcNow).TotalMilliseconds, totalWaitTime);
                if (waitTime <= 0)
                {
                    waitTime = totalWaitTime;
                }
                // Captured inside the lock so the task matches the state just checked.
                waitTask = millMouseReadyTCS.Task;
            }

            if (page != null)
            {
                // Start progress tracking task
                return await waitWithProgressAsync(waitTask, waitTime, page);
            }
            else
            {
                // The cast drops fractional milliseconds. The source only ever yields true, so
                // finishing first means ready.
                var delayTask = Task.Delay((int)waitTime);
                Task completedTask = await Task.WhenAny(waitTask, delayTask);
                if (completedTask == waitTask)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Polls every 100 ms and sets ProgressValue to elapsed time divided by totalWaitTime,
        /// clamped to 0..1; 4750 ms of 9500 gives 0.5. The timeout is seen up to one poll late.
        /// </summary>
        static async Task<bool> waitWithProgressAsync(Task<bool> waitTask, double totalWaitTime, CircularProgressBarPopup page)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            var delayTask = Task.Delay((int)totalWaitTime);

            do
            {
                Task completedTask = await Task.WhenAny(waitTask, Task.Delay(100));
                if (completedTask == waitTask)
                {
                    page.ProgressValue = 1;
                    return true;
                }

                // Update progress
                var progress = (float)(watch.ElapsedMilliseconds / totalWaitTime);
                progress = Math.Min(progress, 1.0f);
                progress = Math.Max(progress, 0.0f);
                page.ProgressValue = progress;
            }
            while (!delayTask.IsCompleted);

            // Final progress update when timeout is reached
            page.ProgressValue = 1;
            // Timing out still fills the bar before returning false.
            return false;
        }
    }
}
