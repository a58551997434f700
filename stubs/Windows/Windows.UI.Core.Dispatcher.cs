// Stand-in for the UWP host API (Windows.UI.Core): the window's dispatcher runs work on the calling thread (there is no UI thread here) and raises accelerator keys.
using System;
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

        public event TypedEventHandler<CoreDispatcher, AcceleratorKeyEventArgs> AcceleratorKeyActivated;

        public bool HasThreadAccess => true;

        public IAsyncAction RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
        {
            agileCallback();
            return Task.CompletedTask.AsAsyncAction();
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
