// Stand-in for Rg.Plugins.Popup's platform start: PopupNavigation needs no platform set-up here; its own assembly is the one to list.
using System.Collections.Generic;
using System.Reflection;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init() { }

        public static IEnumerable<Assembly> GetExtraAssemblies() => new[] { typeof(Popup).Assembly };
    }
}
