// Stand-in for the UWP host API (Windows.UI.Core, Windows.UI.Xaml.Window): the head's one window, which takes the screen, and its pointer cursor, as state only (no screen here).
namespace Windows.UI.Core
{
    public enum CoreCursorType { Arrow, Cross, Custom, Hand, Help, IBeam, SizeAll, SizeNortheastSouthwest, SizeNorthSouth, SizeNorthwestSoutheast, SizeWestEast, UniversalNo, UpArrow, Wait, Pin, Person }

    public class CoreCursor
    {
        public CoreCursor(CoreCursorType type, uint id) { Type = type; Id = id; }

        public CoreCursorType Type { get; }
        public uint Id { get; }
    }

    public partial class CoreWindow
    {
        // null hides the cursor.
        public CoreCursor PointerCursor { get; set; } = new CoreCursor(CoreCursorType.Arrow, 0);
    }
}

namespace Windows.UI.Xaml
{
    public partial class Window
    {
        public static Window Current { get; } = new Window();

        public Core.CoreWindow CoreWindow { get; } = new Core.CoreWindow();

        /// <summary>The control focused last (Control.Focus).</summary>
        internal Controls.Control FocusedElement { get; set; }

        /// <summary>The window's place on the screen, in view pixels: the whole screen (Windows.Graphics.Display).</summary>
        public Foundation.Rect Bounds
        {
            get
            {
                var display = Graphics.Display.DisplayInformation.GetForCurrentView();
                return new Foundation.Rect(0, 0, display.ScreenWidthInRawPixels / display.RawPixelsPerViewPixel, display.ScreenHeightInRawPixels / display.RawPixelsPerViewPixel);
            }
        }
    }
}
