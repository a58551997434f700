// Stand-in for the tracker's device library: there are no LED bars here; the tracker-code check always refuses.
namespace EvriRex
{
    public static class IrcManager
    {
        /// <summary>Would light the given number of LEDs (0 to 14) on each eye's bar; this machine has none.</summary>
        public static void SetLedStatus(uint left, uint right)
        {
        }
    }

    public static class PasswordEncryptionClass
    {
        /// <summary>
        /// The tracker code that licenses the camera with this serial. The maker's derivation is not
        /// here, so there is no key: the value lies outside the codes a caller can give, and valid is false.
        /// </summary>
        public static long GetCameraPassword(uint cameraSerial, out bool valid, int version)
        {
            valid = false;
            return long.MinValue;
        }
    }
}
