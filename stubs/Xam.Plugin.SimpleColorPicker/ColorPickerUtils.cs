// Stand-in for Xam.Plugin.SimpleColorPicker's colour helper: a colour component (0..1) as a byte (0..255).
using System;

namespace Xam.Plugin.SimpleColorPicker
{
    public static class ColorPickerUtils
    {
        public static byte ToByte(this double component) => (byte)Math.Round(Math.Max(0, Math.Min(1, component)) * 255);
    }
}
