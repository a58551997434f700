/*
 * An instance wrapper whose CallInit runs the Xamarin Community Toolkit's XCT.Init.
 */
using Xamarin.Essentials;

namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            Xamarin.CommunityToolkit.Helpers.XCT.Init();
        }
    }

}
