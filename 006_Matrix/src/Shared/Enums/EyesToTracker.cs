/*
 * Which eyes to track; a Description attribute holds each option's display text.
 */
using System.ComponentModel;

namespace Matrix.Shared.Enums
{
    public enum EyesToTracker
    {
        [Description("Entrambi")]
        BothEyes,

        [Description("Sinistro")]
        OnlyLeftEye,

        [Description("Destro")]
        OnlyRightEye
    }
}
