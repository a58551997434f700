/*
 * Sensor type, sensor count, mono flag, pixel form and field count.
 */
namespace VALMETRO.NET.SDK
{
    public struct tDSSensorInfo
    {
        public uint uSensorType;
        public uint uSensorCount;
        public bool bMono;
        public uint uPixForm;
        public int iFieldCount;
    }
}
