using System.ComponentModel;

namespace Matrix.Shared.Enums
{
    /// <summary>
    /// Eye selection methods; Hover has no Description attribute, unlike the other three.
    /// </summary>
    public enum OcularSelection
    {
        [Description("Blink")]
        Blink,

        [Description("AutoClick")]
        Autoclick,

        [Description("Sensore")]
        Sensor,
        Hover
    }
}
