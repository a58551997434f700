// Stand-in for the UWP host API: the head's view and title bar, the on-screen keyboard, display orientation, message
// dialogs and toasts (no screen or user here: a dialog is dismissed, a toast is kept), and cameras (none attached).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.UI.ViewManagement
{
    /// <summary>
    /// Views, dialogs, devices and key injection are plain objects here, with nothing drawn and no
    /// user to answer.
    /// </summary>
    public enum ApplicationViewWindowingMode { Auto, PreferredLaunchViewSize, FullScreen, CompactOverlay, Maximized }
    public enum FullScreenSystemOverlayMode { Standard, Minimal }

    public sealed class ApplicationViewTitleBar
    {
        public Color? BackgroundColor { get; set; }
        public Color? ForegroundColor { get; set; }
        public Color? InactiveBackgroundColor { get; set; }
        public Color? InactiveForegroundColor { get; set; }
        public Color? ButtonBackgroundColor { get; set; }
        public Color? ButtonHoverBackgroundColor { get; set; }
        public Color? ButtonPressedBackgroundColor { get; set; }
        public Color? ButtonInactiveBackgroundColor { get; set; }
        public Color? ButtonForegroundColor { get; set; }
        public Color? ButtonHoverForegroundColor { get; set; }
        public Color? ButtonPressedForegroundColor { get; set; }
        public Color? ButtonInactiveForegroundColor { get; set; }
    }

    public partial class ApplicationView
    {
        public static Size PreferredLaunchViewSize { get; set; }
        public static ApplicationViewWindowingMode PreferredLaunchWindowingMode { get; set; }

        public ApplicationViewTitleBar TitleBar { get; } = new ApplicationViewTitleBar();
        public FullScreenSystemOverlayMode FullScreenSystemOverlayMode { get; set; }
        public Size PreferredMinSize { get; private set; }

        /// <summary>
        /// The size is stored as given, without the limits Windows applies to a preferred minimum
        /// size.
        /// </summary>
        public void SetPreferredMinSize(Size minSize) => PreferredMinSize = minSize;

        /// <summary>
        /// This always succeeds, while Windows may refuse and return false.
        /// </summary>
        public bool TryEnterFullScreenMode() => IsFullScreenMode = true;
    }
}

namespace Windows.UI.ViewManagement.Core
{
    public sealed class CoreInputViewShowingEventArgs
    {
        public bool Canceled { get; private set; }
        public bool TryCancel() => Canceled = true;
    }

    /// <summary>The on-screen keyboard: Show raises PrimaryViewShowing, which a handler may cancel.</summary>
    public sealed class CoreInputView
    {
        static readonly CoreInputView Current = new CoreInputView();

        public static CoreInputView GetForCurrentView() => Current;

        public bool Visible { get; private set; }

        public event TypedEventHandler<CoreInputView, CoreInputViewShowingEventArgs> PrimaryViewShowing;

        public bool TryShow()
        {
            var args = new CoreInputViewShowingEventArgs();
            PrimaryViewShowing?.Invoke(this, args);
            return Visible = !args.Canceled;
        }

        public bool TryHide()
        {
            Visible = false;
            return true;
        }
    }
}

namespace Windows.Graphics.Display
{
    public enum ResolutionScale { Invalid = 0, Scale100Percent = 100, Scale125Percent = 125, Scale150Percent = 150, Scale200Percent = 200 }
    [Flags] public enum DisplayOrientations { None = 0, Landscape = 1, Portrait = 2, LandscapeFlipped = 4, PortraitFlipped = 8 }

    public partial class DisplayInformation
    {
        public ResolutionScale ResolutionScale => (ResolutionScale)(int)Math.Round(RawPixelsPerViewPixel * 100);
        /// <summary>
        /// Only Landscape or Portrait comes back, taken from the raw screen size; the flipped
        /// orientations Windows can report never appear.
        /// </summary>
        public DisplayOrientations CurrentOrientation => ScreenWidthInRawPixels >= ScreenHeightInRawPixels ? DisplayOrientations.Landscape : DisplayOrientations.Portrait;
        public event TypedEventHandler<DisplayInformation, object> OrientationChanged;
    }
}

namespace Windows.UI.Popups
{
    public interface IUICommand { string Label { get; } }

    public sealed class UICommand : IUICommand
    {
        public UICommand(string label) { Label = label; }
        public string Label { get; }
    }

    /// <summary>No user answers here: the dialog is dismissed, which picks its cancel command.</summary>
    public sealed class MessageDialog
    {
        public MessageDialog(string content, string title) { Content = content; Title = title; }
        public string Content { get; }
        public string Title { get; }
        public IList<IUICommand> Commands { get; } = new List<IUICommand>();
        public uint CancelCommandIndex { get; set; }
        public uint DefaultCommandIndex { get; set; }
        /// <summary>
        /// This returns at once with no dialog, while Windows waits for the user; an index beyond
        /// the commands, or an empty list, gives null.
        /// </summary>
        public IAsyncOperation<IUICommand> ShowAsync() => Task.FromResult(Commands.ElementAtOrDefault((int)CancelCommandIndex)).AsAsyncOperation();
    }
}

namespace Windows.Data.Xml.Dom
{
    public sealed class XmlDocument
    {
        internal global::System.Xml.XmlDocument Document { get; } = new global::System.Xml.XmlDocument();
        public void LoadXml(string xml) => Document.LoadXml(xml);
        public string GetXml() => Document.OuterXml;
    }
}

namespace Windows.UI.Notifications
{
    public sealed class ToastNotification
    {
        public ToastNotification(Data.Xml.Dom.XmlDocument content) { Content = content; }
        public Data.Xml.Dom.XmlDocument Content { get; }
    }

    /// <summary>Shown toasts are written to the console, one line of texts each.</summary>
    public sealed class ToastNotifier
    {
        public void Show(ToastNotification notification) =>
            Console.WriteLine("[toast] " + string.Join(" - ", notification.Content.Document.GetElementsByTagName("text").Cast<global::System.Xml.XmlNode>().Select(n => n.InnerText)));
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier() => new ToastNotifier();
    }
}

namespace Windows.ApplicationModel.Core
{
    public sealed class CoreApplicationView
    {
        public UI.Core.CoreWindow CoreWindow => UI.Core.CoreWindow.GetForCurrentThread();
    }

    public static class CoreApplication
    {
        public static CoreApplicationView MainView { get; } = new CoreApplicationView();
    }
}

namespace Windows.Devices.Enumeration
{
    public enum DeviceClass { All = 0, AudioCapture = 1, AudioRender = 2, PortableStorageDevice = 3, VideoCapture = 4 }
    public enum Panel { Unknown, Front, Back, Top, Bottom, Left, Right }

    public sealed class EnclosureLocation { public Panel Panel { get; internal set; } }

    /// <summary>
    /// The devices attached: one camera (an external one, its id the folder) while the folder the CAMERA_FRAMES setting names
    /// exists, as the camera SDK stand-ins have it; no other device.
    /// </summary>
    public sealed class DeviceInformation
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public EnclosureLocation EnclosureLocation { get; internal set; }

        public static IAsyncOperation<IReadOnlyList<DeviceInformation>> FindAllAsync(DeviceClass deviceClass)
        {
            var frames = global::System.Environment.GetEnvironmentVariable("CAMERA_FRAMES");
            var devices = new List<DeviceInformation>();
            if (deviceClass == DeviceClass.VideoCapture && !string.IsNullOrEmpty(frames) && global::System.IO.Directory.Exists(frames))
                devices.Add(new DeviceInformation { Id = frames, Name = new global::System.IO.DirectoryInfo(frames).Name });
            return Task.FromResult((IReadOnlyList<DeviceInformation>)devices).AsAsyncOperation();
        }
    }
}

namespace Windows.UI.Input.Preview.Injection
{
    public enum InjectedInputKeyOptions : uint { None = 0, ExtendedKey = 1, KeyUp = 2, ScanCode = 8, Unicode = 4 }

    public class InjectedInputKeyboardInfo
    {
        public InjectedInputKeyOptions KeyOptions { get; set; }
        public ushort ScanCode { get; set; }
        public ushort VirtualKey { get; set; }
    }

    public partial class InputInjector
    {
        /// <summary>
        /// The keys reach the window that has the focus, this app's: its dispatcher raises each as the keyboard would (a
        /// Unicode character as one character event), and a character goes on, on the main thread, to the window's focused
        /// element when that is a RichEditBox, which types it.
        /// </summary>
        public void InjectKeyboardInput(IEnumerable<InjectedInputKeyboardInfo> input)
        {
            foreach (var key in input)
            {
                var up = key.KeyOptions.HasFlag(InjectedInputKeyOptions.KeyUp);
                var character = key.KeyOptions.HasFlag(InjectedInputKeyOptions.Unicode);
                // A Unicode key-up is dropped, so each injected character is raised and typed
                // once, on its key-down.
                if (character && up) continue;
                var type = character ? UI.Core.CoreAcceleratorKeyEventType.Character : up ? UI.Core.CoreAcceleratorKeyEventType.KeyUp : UI.Core.CoreAcceleratorKeyEventType.KeyDown;
                UI.Core.CoreWindow.GetForCurrentThread().Dispatcher.RaiseAcceleratorKey(new UI.Core.AcceleratorKeyEventArgs(type,
                    (Windows.System.VirtualKey)(character ? key.ScanCode : key.VirtualKey), new UI.Core.CorePhysicalKeyStatus { IsKeyReleased = up }));
                // Only characters edit the box: keys such as Back or the arrows raise accelerator
                // events but never change the focused box's text, as they would on Windows.
                if (character)
                {
                    var text = ((char)key.ScanCode).ToString();
                    _ = UI.Xaml.Window.Current.Dispatcher.RunAsync(UI.Core.CoreDispatcherPriority.Normal, () => (UI.Xaml.Window.Current.FocusedElement as UI.Xaml.Controls.RichEditBox)?.Type(text));
                }
            }
        }
    }
}

namespace Windows.Services.Store { static class Namespace { } }
namespace Windows.Media.Effects { static class Namespace { } }
