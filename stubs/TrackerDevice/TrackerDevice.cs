// Stand-in for the tracker's device library: the LED bars keep the levels last set; the tracker-code check always refuses.
namespace EvriRex
{
    public static class IrcManager
    {
        public static uint LeftLeds { get; private set; }
        public static uint RightLeds { get; private set; }

        /// <summary>Lights the given number of LEDs (0 to 14) on each eye's bar.</summary>
        public static void SetLedStatus(uint left, uint right)
        {
            LeftLeds = left;
            RightLeds = right;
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
