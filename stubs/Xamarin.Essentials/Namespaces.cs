// Stand-in for Xamarin.Essentials: classes that 006 names (using static, aliases) and takes no member from.
namespace Xamarin.Essentials
{
    public static class DeviceInfo { }
    public static class Permissions { }
    public static class Platform { }
}
