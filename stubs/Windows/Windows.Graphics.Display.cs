// Stand-in for the UWP host API (Windows.Graphics.Display): the screen comes from the UWP_DISPLAY setting ("1920x1080@96", the default).
using System;

namespace Windows.Graphics.Display
{
    public partial class DisplayInformation
    {
        public static DisplayInformation GetForCurrentView()
        {
            var parts = (Environment.GetEnvironmentVariable("UWP_DISPLAY") ?? "1920x1080@96").Split('x', '@');
            return new DisplayInformation { ScreenWidthInRawPixels = uint.Parse(parts[0]), ScreenHeightInRawPixels = uint.Parse(parts[1]), LogicalDpi = parts.Length > 2 ? float.Parse(parts[2]) : 96 };
        }

        public uint ScreenWidthInRawPixels { get; private set; }
        public uint ScreenHeightInRawPixels { get; private set; }
        public float LogicalDpi { get; private set; }
        public double RawPixelsPerViewPixel => LogicalDpi / 96d;
    }
}
