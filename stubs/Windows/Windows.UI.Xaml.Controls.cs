// Stand-in for the UWP host API (Windows.UI.Xaml.Controls and its neighbours): the controls and navigation the head uses, as plain objects.
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace Windows.UI.Xaml.Controls
{
    /// <summary>
    /// Controls are plain objects here, with no templates, rendering or visual tree.
    /// </summary>
    public enum LightDismissOverlayMode { Auto, On, Off }

    public class Control : FrameworkElement
    {
        public static DependencyProperty BorderThicknessProperty { get; } = DependencyProperty.Register(nameof(BorderThickness), typeof(Thickness), typeof(Control), null);
        public static DependencyProperty BackgroundProperty { get; } = DependencyProperty.Register(nameof(Background), typeof(Brush), typeof(Control), null);

        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public Brush Foreground { get; set; }
        public double FontSize { get; set; } = 14;
        public FontFamily FontFamily { get; set; }

        /// <summary>Makes the control the window's focused element, the one injected characters reach.</summary>
        public bool Focus(FocusState value)
        {
            // This always moves focus and returns true, while Windows refuses for a control that
            // cannot take focus.
            Window.Current.FocusedElement = this;
            return true;
        }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
        /// <summary>
        /// Windows gives the root of the generated content template; here it is the content itself,
        /// when that is a UIElement.
        /// </summary>
        public UIElement ContentTemplateRoot => Content as UIElement;
    }

    public class ItemsControl : Control
    {
        /// <summary>
        /// This is a StackPanel from construction, while Windows has no panel until the items are
        /// presented.
        /// </summary>
        public Panel ItemsPanelRoot { get; } = new StackPanel();
    }

    public class StackPanel : Panel { }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public IList<UIElement> Children { get; } = new List<UIElement>();
        public Brush Background { get; set; }
    }

    public class Grid : Panel { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public double FontSize { get; set; } = 14;
        public FontFamily FontFamily { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextTrimming TextTrimming { get; set; }
        public int MaxLines { get; set; }
        public Brush Foreground { get; set; }
        public TextAlignment TextAlignment { get; set; }

        // No text layout here: a character is taken as 0.6 of the font size wide and a line as 1.33 high, wrapped to the width given.
        protected override Size MeasureOverride(Size availableSize)
        {
            var lines = (Text ?? "").Split('\n');
            double charWidth = FontSize * 0.6, width = 0, rows = 0;
            foreach (var line in lines)
            {
                var lineWidth = line.Length * charWidth;
                var wraps = TextWrapping != TextWrapping.NoWrap && lineWidth > availableSize.Width ? Math.Ceiling(lineWidth / availableSize.Width) : 1;
                width = Math.Max(width, Math.Min(lineWidth, availableSize.Width));
                rows += wraps;
            }
            if (MaxLines > 0) rows = Math.Min(rows, MaxLines);
            return new Size(width, Math.Min(rows * FontSize * 1.33, availableSize.Height));
        }
    }

    public class ListViewItem : ContentControl { }
    public class ListView : ItemsControl { }
    public class Button : ContentControl { }
    public class Border : FrameworkElement { }

    public class Page : UserControl
    {
        public Frame Frame { get; internal set; }
    }

    /// <summary>Shows one page at a time: Navigate creates the page of the given type and keeps it as Content.</summary>
    public class Frame : ContentControl
    {
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>
        /// parameter is ignored and no page lifecycle or back stack runs, while Windows hands the
        /// parameter to the page's OnNavigatedTo.
        /// </summary>
        public bool Navigate(Type sourcePageType, object parameter)
        {
            try
            {
                var page = Activator.CreateInstance(sourcePageType);
                if (page is Page p) p.Frame = this;
                Content = page;
                return true;
            }
            catch (Exception e) when (NavigationFailed != null)
            {
                NavigationFailed(this, new NavigationFailedEventArgs(sourcePageType, e.InnerException ?? e));
                return false;
            }
        }
    }

    public sealed class FlyoutPresenter : ContentControl { }

    public class Flyout : DependencyObject
    {
        public Style FlyoutPresenterStyle { get; set; }
        public LightDismissOverlayMode LightDismissOverlayMode { get; set; }
        public FrameworkElement Target { get; protected set; }
    }

    public class CaptureElement : FrameworkElement
    {
        public Windows.Media.Capture.MediaCapture Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class MediaPlayerElement : Control
    {
        public Windows.Media.Playback.MediaPlayer MediaPlayer { get; private set; }
        public void SetMediaPlayer(Windows.Media.Playback.MediaPlayer mediaPlayer) => MediaPlayer = mediaPlayer;
    }

    public class RichEditBox : Control
    {
        public Windows.UI.Text.RichEditTextDocument Document { get; } = new Windows.UI.Text.RichEditTextDocument();
        public Windows.UI.Text.RichEditTextDocument TextDocument => Document;
        public bool PreventKeyboardDisplayOnProgrammaticFocus { get; set; }
        public event RoutedEventHandler SelectionChanged;
        /// <summary>
        /// This is raised only by Type here, not when the document is changed through SetText or a
        /// range, as it is on Windows.
        /// </summary>
        public event RoutedEventHandler TextChanged;

        /// <summary>A character the keyboard sends while the box has the focus: typed at the selection.</summary>
        internal void Type(string text)
        {
            Document.Selection.TypeText(text);
            TextChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            SelectionChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }
    }
}

namespace Windows.UI.Xaml
{
    public enum FocusState { Unfocused, Pointer, Keyboard, Programmatic }

    public enum TextAlignment { Center = 0, Left = 1, Start = 1, Right = 2, End = 2, Justify = 3, DetectFromContent = 4 }
}

namespace Windows.UI.Xaml.Navigation
{
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed class NavigationFailedEventArgs
    {
        internal NavigationFailedEventArgs(Type sourcePageType, Exception exception) { SourcePageType = sourcePageType; Exception = exception; }
        public Type SourcePageType { get; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }
}

namespace Windows.UI.Xaml.Controls.Primitives { static class Namespace { } }
namespace Windows.UI.Xaml.Data { static class Namespace { } }
namespace Windows.UI.Xaml.Documents { static class Namespace { } }

namespace Windows.UI.Xaml.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public class Brush : DependencyObject { public double Opacity { get; set; } = 1; }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; }
    }

    public class Transform : DependencyObject { }
    public class Projection : DependencyObject { }

    public class GeneralTransform : DependencyObject
    {
        /// <summary>
        /// The point comes back unchanged, while Windows applies the transform.
        /// </summary>
        public Point TransformPoint(Point point) => point;
    }
}
