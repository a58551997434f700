// Stand-in for the Xamarin.Forms platform (UWP head): Forms.Init installs the platform services, so that Application, bindings and pages work without a screen.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        // The head passes its launch arguments and the assemblies holding its services; here there is no window to open.
        public static void Init(object launchArgs = null, IEnumerable<Assembly> rendererAssemblies = null)
        {
            if (rendererAssemblies != null)
                Registrar.ExtraAssemblies = rendererAssemblies.ToArray();
            Device.PlatformServices = new Platform.UWP.PlatformServices();
            Registrar.RegisterAll(new[] { typeof(Platform.UWP.ExportRendererAttribute) });
            Device.SetIdiom(TargetIdiom.Desktop);
            DependencyService.Register<ISystemResourcesProvider, Platform.UWP.SystemResourcesProvider>();
        }

        // Flags set before Init turn on the platform's experimental features.
        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);
    }
}
