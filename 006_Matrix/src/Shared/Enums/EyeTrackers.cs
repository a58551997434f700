/*
 * Eye tracker choices; None is declared last, so its value is 6.
 */
namespace Matrix.Shared.Enums
{
    public enum EyeTrackers
    {
        LorvitixV2,
        LorvitixV3,
        Eyetech,
        Intelligaze,
        ExternalTracker,
        LorvitixV1,
        None
    }
}
