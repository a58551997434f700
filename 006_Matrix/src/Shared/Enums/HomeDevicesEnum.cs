/*
 * Five home device kinds; Tv is the default value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum HomeDevicesEnum
    {
        Tv,
        Decoder,
        DvdPlayer,
        HiFi,
        AirConditioning
    }
}
