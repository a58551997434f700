/*
 * Exposes Helpers.XCT.Init through an instance method, CallInit, that only forwards the call.
 */
namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            Helpers.XCT.Init();
        }
    }
}
