// Stand-in for the UWP host API (Windows.UI.Core): the window's dispatcher is the app's main thread, running the work sent to it one item at a time, in order; it raises accelerator keys.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.System;

namespace Windows.UI.Core
{
    public enum CoreDispatcherPriority { Idle = -2, Low = -1, Normal = 0, High = 1 }
    public enum CoreAcceleratorKeyEventType { Character = 2, DeadCharacter = 3, KeyDown = 0, KeyUp = 1, SystemCharacter = 6, SystemDeadCharacter = 7, SystemKeyDown = 4, SystemKeyUp = 5, UnicodeCharacter = 8 }

    public delegate void DispatchedHandler();

    public struct CorePhysicalKeyStatus
    {
        public bool WasKeyDown;
        public bool IsKeyReleased;
    }

    public sealed class AcceleratorKeyEventArgs
    {
        public AcceleratorKeyEventArgs(CoreAcceleratorKeyEventType eventType, VirtualKey virtualKey, CorePhysicalKeyStatus keyStatus) { EventType = eventType; VirtualKey = virtualKey; KeyStatus = keyStatus; }
        public CoreAcceleratorKeyEventType EventType { get; }
        public VirtualKey VirtualKey { get; }
        public CorePhysicalKeyStatus KeyStatus { get; }
        public bool Handled { get; set; }
    }

    public sealed class CoreDispatcher
    {
        internal static CoreDispatcher Current { get; } = new CoreDispatcher();

        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread thread;

        // The main thread: what it awaits comes back to it (its synchronization context posts to the queue); what it throws goes to
        // the application's UnhandledException, and ends the process unless a handler marks it handled.
        CoreDispatcher()
        {
            thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
                foreach (var item in work.GetConsumingEnumerable())
                    try { item(); }
                    catch (Exception e) when (Xaml.Application.Current?.Handles(e) == true) { }
            }) { IsBackground = true, Name = "Main thread" };
            thread.Start();
        }

        public event TypedEventHandler<CoreDispatcher, AcceleratorKeyEventArgs> AcceleratorKeyActivated;

        public bool HasThreadAccess => Thread.CurrentThread == thread;

        // The callback's exception goes to the action returned.
        public IAsyncAction RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            work.Add(() =>
            {
                try { agileCallback(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.AsAsyncAction();
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            readonly CoreDispatcher dispatcher;
            public MainThreadContext(CoreDispatcher dispatcher) { this.dispatcher = dispatcher; }
            public override void Post(SendOrPostCallback d, object state) => dispatcher.work.Add(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>Raises a key as the window's keyboard would.</summary>
        public void RaiseAcceleratorKey(AcceleratorKeyEventArgs args) => AcceleratorKeyActivated?.Invoke(this, args);
    }

    public partial class CoreWindow
    {
        static readonly CoreWindow ForThread = new CoreWindow();

        public static CoreWindow GetForCurrentThread() => ForThread;

        public CoreDispatcher Dispatcher => CoreDispatcher.Current;
    }
}

namespace Windows.UI.Xaml
{
    public partial class Window
    {
        public UIElement Content { get; set; }

        public Core.CoreDispatcher Dispatcher => Core.CoreDispatcher.Current;

        public bool Visible { get; private set; }

        public void Activate() => Visible = true;
    }
}
