namespace EyeTrackingConsole.UUIRT.Enums
{
    /// <summary>
    /// The USB-UIRT's infrared emitters; All sends on every zone.
    /// </summary>
    public enum Emitter
    {
        All,
        Internal,
        External1,
        External2
    }
}
