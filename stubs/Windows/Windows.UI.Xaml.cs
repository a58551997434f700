// Stand-in for the UWP host API (Windows.UI.Xaml): the element tree the head's renderers and pages build, as plain objects (no screen here).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;

namespace Windows.UI.Xaml
{
    public enum FlowDirection { LeftToRight, RightToLeft }
    public enum TextWrapping { NoWrap = 1, Wrap = 2, WrapWholeWords = 3 }
    public enum TextTrimming { None, CharacterEllipsis, WordEllipsis, Clip }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public struct Thickness
    {
        public Thickness(double uniformLength) { Left = Top = Right = Bottom = uniformLength; }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left, Top, Right, Bottom;
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback) : this(defaultValue) { PropertyChangedCallback = propertyChangedCallback; }
        public object DefaultValue { get; }
        public PropertyChangedCallback PropertyChangedCallback { get; }
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public delegate void DependencyPropertyChangedCallback(DependencyObject sender, DependencyProperty dp);

    public sealed class DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue) { Property = property; OldValue = oldValue; NewValue = newValue; }
        public DependencyProperty Property { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public sealed class DependencyProperty
    {
        DependencyProperty(string name, Type propertyType, PropertyMetadata metadata) { Name = name; PropertyType = propertyType; Metadata = metadata; }
        internal string Name { get; }
        internal Type PropertyType { get; }
        internal PropertyMetadata Metadata { get; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata) => new DependencyProperty(name, propertyType, typeMetadata);
    }

    /// <summary>Keeps property values by DependencyProperty and calls their changed callbacks.</summary>
    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        readonly Dictionary<long, (DependencyProperty property, DependencyPropertyChangedCallback callback)> callbacks = new Dictionary<long, (DependencyProperty, DependencyPropertyChangedCallback)>();
        long nextToken;

        public Core.CoreDispatcher Dispatcher => Core.CoreDispatcher.Current;

        public object GetValue(DependencyProperty dp) =>
            values.TryGetValue(dp, out var value) ? value : dp.Metadata?.DefaultValue ?? (dp.PropertyType.IsValueType ? Activator.CreateInstance(dp.PropertyType) : null);

        public void SetValue(DependencyProperty dp, object value)
        {
            var old = GetValue(dp);
            values[dp] = value;
            if (Equals(old, value)) return;
            dp.Metadata?.PropertyChangedCallback?.Invoke(this, new DependencyPropertyChangedEventArgs(dp, old, value));
            foreach (var registered in new List<(DependencyProperty property, DependencyPropertyChangedCallback callback)>(callbacks.Values))
                if (registered.property == dp) registered.callback(this, dp);
        }

        public long RegisterPropertyChangedCallback(DependencyProperty dp, DependencyPropertyChangedCallback callback)
        {
            callbacks[++nextToken] = (dp, callback);
            return nextToken;
        }

        public void UnregisterPropertyChangedCallback(DependencyProperty dp, long token) => callbacks.Remove(token);
    }

    public class UIElement : DependencyObject
    {
        public Point RenderTransformOrigin { get; set; }
        public Size DesiredSize { get; private set; }
        internal Size RenderSize { get; set; }

        public event Input.PointerEventHandler PointerEntered;
        public event Input.PointerEventHandler PointerExited;
        public event Input.PointerEventHandler PointerPressed;
        public event Input.PointerEventHandler PointerReleased;
        public event Input.DoubleTappedEventHandler DoubleTapped;
        public event Input.RightTappedEventHandler RightTapped;
        public event Input.HoldingEventHandler Holding;
        public event Input.KeyEventHandler KeyDown;
        public event Input.KeyEventHandler KeyUp;
        public event Input.KeyEventHandler PreviewKeyDown;
        public event RoutedEventHandler LostFocus;
        public event TypedEventHandler<UIElement, Input.LosingFocusEventArgs> LosingFocus;

        /// <summary>
        /// Sets DesiredSize straight from MeasureOverride and ignores Margin, Width, Height,
        /// MinWidth and MinHeight, unlike UWP, whose FrameworkElement adds the margin and clamps to
        /// those sizes.
        /// </summary>
        public void Measure(Size availableSize) => DesiredSize = MeasureOverride(availableSize);
        protected virtual Size MeasureOverride(Size availableSize) => new Size(0, 0);
        /// <summary>
        /// Does nothing here, unlike UWP, where UpdateLayout runs any pending measure and arrange
        /// pass at once.
        /// </summary>
        public void UpdateLayout() { }
    }

    public class FrameworkElement : UIElement
    {
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        /// <summary>
        /// Gives Width as soon as it is set, else RenderSize, unlike UWP, where ActualWidth and
        /// ActualHeight come only from layout and stay 0 before the first pass.
        /// </summary>
        public double ActualWidth => double.IsNaN(Width) ? RenderSize.Width : Width;
        public double ActualHeight => double.IsNaN(Height) ? RenderSize.Height : Height;
        public Thickness Margin { get; set; }
        public string Name { get; set; }
        public FlowDirection FlowDirection { get; set; }
        public Media.Brush FocusVisualPrimaryBrush { get; set; }
        public Media.Brush FocusVisualSecondaryBrush { get; set; }

        public event RoutedEventHandler Loaded;

        /// <summary>Raised by the platform once the element is in the shown page's tree (stubs/Xamarin.Forms.Platform.UAP).</summary>
        internal void OnLoaded() => Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    public sealed class Setter
    {
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; }
        public object Value { get; }
    }

    public sealed class Style
    {
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    public sealed class UnhandledExceptionEventArgs
    {
        public UnhandledExceptionEventArgs(Exception exception) { Exception = exception; Message = exception.Message; }
        public Exception Exception { get; }
        public string Message { get; }
        public bool Handled { get; set; }
    }

    public delegate void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e);
    public delegate void SuspendingEventHandler(object sender, SuspendingEventArgs e);
    public delegate void EnteredBackgroundEventHandler(object sender, EnteredBackgroundEventArgs e);
    public delegate void LeavingBackgroundEventHandler(object sender, LeavingBackgroundEventArgs e);

    /// <summary>The head's application object: the UWP runtime launches it and hands it the console's App Service connections.</summary>
    public class Application
    {
        public static Application Current { get; private set; }

        public Application() { Current = this; }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public event UnhandledExceptionEventHandler UnhandledException;

        /// <summary>An exception the main thread's work threw, raised to the handlers: whether one marked it handled.</summary>
        internal bool Handles(Exception exception)
        {
            var args = new UnhandledExceptionEventArgs(exception);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }

        public event SuspendingEventHandler Suspending;
        public event EventHandler<object> Resuming;
        public event EnteredBackgroundEventHandler EnteredBackground;
        public event LeavingBackgroundEventHandler LeavingBackground;

        /// <summary>
        /// Loads nothing here, unlike UWP, which parses the XAML at that address into the
        /// component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator) { }

        protected virtual void OnLaunched(LaunchActivatedEventArgs args) { }
        protected virtual void OnActivated(IActivatedEventArgs args) { }
        protected virtual void OnBackgroundActivated(BackgroundActivatedEventArgs args) { }

        /// <summary>The runtime's part: each console that opens an App Service connection activates the running app in the background.</summary>
        public static global::System.Net.Sockets.TcpListener ListenForAppServices() => Windows.ApplicationModel.AppService.AppServiceConnection.Listen(args => Current.OnBackgroundActivated(args));

        public void Exit() => Environment.Exit(0);
    }
}

namespace Windows.ApplicationModel
{
    public sealed class SuspendingDeferral { public void Complete() { } }
    /// <summary>
    /// Deadline stays default(DateTimeOffset) here, unlike UWP, which gives the time by which
    /// suspension must end.
    /// </summary>
    public sealed class SuspendingOperation { public SuspendingDeferral GetDeferral() => new SuspendingDeferral(); public DateTimeOffset Deadline { get; } }
    public sealed class SuspendingEventArgs { public SuspendingOperation SuspendingOperation { get; } = new SuspendingOperation(); }
    public sealed class EnteredBackgroundEventArgs { }
    public sealed class LeavingBackgroundEventArgs { }
}

namespace Windows.ApplicationModel.Activation
{
    public enum ApplicationExecutionState { NotRunning, Running, Suspended, Terminated, ClosedByUser }
    public enum ActivationKind { Launch = 0, StartupTask = 1020 }

    public interface IActivatedEventArgs
    {
        ActivationKind Kind { get; }
        ApplicationExecutionState PreviousExecutionState { get; }
    }

    public sealed class LaunchActivatedEventArgs : IActivatedEventArgs
    {
        public ActivationKind Kind => ActivationKind.Launch;
        /// <summary>
        /// Always NotRunning in this stub, unlike UWP, which reports the state the app was in
        /// before this activation, such as Suspended or Terminated.
        /// </summary>
        public ApplicationExecutionState PreviousExecutionState => ApplicationExecutionState.NotRunning;
        public string Arguments { get; set; } = "";
        public bool PrelaunchActivated { get; set; }
    }

    public sealed class StartupTaskActivatedEventArgs : IActivatedEventArgs
    {
        public ActivationKind Kind => ActivationKind.StartupTask;
        public ApplicationExecutionState PreviousExecutionState => ApplicationExecutionState.NotRunning;
        public string TaskId { get; set; }
    }
}
