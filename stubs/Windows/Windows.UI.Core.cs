// Stand-in for the UWP host API (Windows.UI.Core, Windows.UI.Xaml.Window): the head's one window and its pointer cursor, as state only (no screen here).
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
    }
}
