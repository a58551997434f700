namespace CameraAcquisitionLib
{
    /// <summary>
    /// Tecnologia utilizzata della videocamera digitale.
    /// </summary> 
    public enum Technology
    {
        /// <summary>
        /// Indica che la tecnologia utilizzata è quella oscurata.
        /// </summary>
        DARK = 0,
        /// <summary>
        /// Indica che la tecnologia utilizzata è quella luminosa.
        /// </summary>
        BRIGHT = 1,
    }
}
