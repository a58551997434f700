// Stand-in for the UWP host API (Windows.UI.Xaml.Input): pointer, tap and key events as data (no input devices here).
using Windows.Foundation;
using Windows.System;

namespace Windows.UI.Xaml.Input
{
    public enum ManipulationModes : uint { None = 0, System = 0x10000, All = 0xFFFF }

    public delegate void PointerEventHandler(object sender, PointerRoutedEventArgs e);
    public delegate void TappedEventHandler(object sender, TappedRoutedEventArgs e);
    public delegate void DoubleTappedEventHandler(object sender, DoubleTappedRoutedEventArgs e);
    public delegate void RightTappedEventHandler(object sender, RightTappedRoutedEventArgs e);
    public delegate void HoldingEventHandler(object sender, HoldingRoutedEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyRoutedEventArgs e);

    public sealed class Pointer
    {
        public uint PointerId { get; set; }
    }

    public sealed class PointerRoutedEventArgs : RoutedEventArgs
    {
        public Pointer Pointer { get; set; } = new Pointer();
        public bool Handled { get; set; }
        public Point Position { get; set; }
        public Windows.UI.Input.PointerPoint GetCurrentPoint(UIElement relativeTo) => new Windows.UI.Input.PointerPoint(Position);
    }

    public sealed class TappedRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        public Point Position { get; set; }
        public Point GetPosition(UIElement relativeTo) => Position;
    }

    public sealed class DoubleTappedRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        public Point Position { get; set; }
        public Point GetPosition(UIElement relativeTo) => Position;
    }

    public sealed class RightTappedRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        public Point Position { get; set; }
        public Point GetPosition(UIElement relativeTo) => Position;
    }

    public sealed class HoldingRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        public Point Position { get; set; }
        public Point GetPosition(UIElement relativeTo) => Position;
    }

    public sealed class KeyRoutedEventArgs : RoutedEventArgs
    {
        public VirtualKey Key { get; set; }
        public bool Handled { get; set; }
    }

    public sealed class LosingFocusEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
        public bool Handled { get; set; }
        public DependencyObject NewFocusedElement { get; set; }
        public bool TryCancel() => Cancel = true;
    }
}

namespace Windows.UI.Input
{
    public sealed class PointerPoint
    {
        internal PointerPoint(Point position) { Position = position; }
        public Point Position { get; }
    }
}
