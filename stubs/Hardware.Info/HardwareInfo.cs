// Stand-in for Hardware.Info (not served): the namespace UUIRT/Hardware/DeviceInfo.cs imports; it calls none of its members.
namespace Hardware.Info
{
    public class HardwareInfo
    {
    }
}
