/*
 * Ways to interact with a grid; TouchAndMouse is the default value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum GridInteractionType
    {
        TouchAndMouse,
        ManualScan,
        AutoScan,
        Tracker,
        Keys,
        SignageControl,
        AUTO_SCAN_WITH_GZ
    }
}
