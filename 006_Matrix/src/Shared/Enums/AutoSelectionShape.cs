/*
 * Selection shapes; each member carries a Description attribute with its display text, which
 * reflection can read, and None is value 0.
 */
using System.ComponentModel;

namespace Matrix.Shared.Enums
{
    public enum AutoSelectionShape
    {
        [Description("Non mostra nulla")]
        None,
        [Description("Completamento cerchio")]
        CircleCompletion,
        [Description("Completamento torta")]
        CakeCompletion,
        [Description("Ingrandimento punto")]
        PointMagnification,
        [Description("Rimpicciolimento punto")]
        PointReduction
    }
}
