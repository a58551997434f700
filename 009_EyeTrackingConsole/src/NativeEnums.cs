/*
 * Typed Win32 constants for alpha blending, window styles, layered-window attributes and updates,
 * and magnifier styles; the Flags-marked enums combine by bitwise OR, so ULW_COLORKEY | ULW_ALPHA
 * = 3.
 */
using System;
using System.ComponentModel;

[Flags]
internal enum BlendOperations : byte
{
    AC_SRC_OVER = 0x00,
    AC_SRC_ALPHA = 0x01
}

[Description("Common extended window styles")]
internal enum CommonExtendedWindowStyles : int
{
    WS_EX_OVERLAPPEDWINDOW = 0x00000300,
    WS_EX_PALETTEWINDOW = 0x00000188
}

[Description("Common window styles")]
internal enum CommonWindowStyles : int
{
    WS_TILED = 0x00000000,
    WS_ICONIC = 0x20000000,
    WS_SIZEBOX = 0x00040000,
    /// <summary>
    /// Shares its value with WS_TILEDWINDOW, so converting 0x00CF0000 back to a name may yield
    /// either.
    /// </summary>
    WS_OVERLAPPEDWINDOW = 0x00CF0000,
    WS_TILEDWINDOW = 0x00CF0000,
    /// <summary>
    /// Written as a negative decimal because the value's top bit is set and the enum is a signed
    /// int.
    /// </summary>
    WS_POPUPWINDOW = -2138570752,
    WS_CHILDWINDOW = 0x40000000
}

internal enum FilterMode : int
{
    MW_FILTERMODE_EXCLUDE = 0,
    MW_FILTERMODE_INCLUDE = 1
}

[Flags]
[Description("Layered window flags")]
internal enum LayeredWindowAttributeFlags : int
{
    LWA_COLORKEY = 0x00000001,
    LWA_ALPHA = 0x00000002
}

[Flags]
internal enum LayeredWindowUpdateFlags : int
{
    ULW_COLORKEY = 0x00000001,
    ULW_ALPHA = 0x00000002,
    ULW_OPAQUE = 0x00000004
}

internal enum MagnifierStyle : int
{
    MS_SHOWMAGNIFIEDCURSOR = 0x0001,
    MS_CLIPAROUNDCURSOR = 0x0002,
    MS_INVERTCOLORS = 0x0004
}
