// Stand-in for Vanara.PInvoke.User32 (not served): the class ExternalTrackerHandler imports with "using static"; it calls none of its members.
namespace Vanara.PInvoke
{
    public static partial class User32
    {
    }
}
