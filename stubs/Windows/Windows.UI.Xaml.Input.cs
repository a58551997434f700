// Stand-in for the UWP host API (Windows.UI.Xaml.Input): pointer, tap and key events as data (no input devices here).
using Windows.System;

namespace Windows.UI.Xaml.Input
{
    /// <summary>
    /// Event data is kept as settable properties; KeyRoutedEventArgs.Key, read-only on Windows, can
    /// be set here, so any caller can build a key event.
    /// </summary>
    public delegate void PointerEventHandler(object sender, PointerRoutedEventArgs e);
    public delegate void DoubleTappedEventHandler(object sender, DoubleTappedRoutedEventArgs e);
    public delegate void RightTappedEventHandler(object sender, RightTappedRoutedEventArgs e);
    public delegate void HoldingEventHandler(object sender, HoldingRoutedEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyRoutedEventArgs e);

    public sealed class PointerRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public sealed class TappedRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public sealed class DoubleTappedRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public sealed class RightTappedRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public sealed class HoldingRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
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
