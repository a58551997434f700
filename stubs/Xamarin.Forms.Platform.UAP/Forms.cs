// Stand-in for the Xamarin.Forms platform (UWP head): Forms.Init installs the platform services, its layout cycle and the screen, so that Application, bindings and pages work without a screen.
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
            Device.PlatformInvalidator = new Platform.UWP.LayoutCycle();
            Device.Info = new Screen();
            Registrar.RegisterAll(new[] { typeof(Platform.UWP.ExportRendererAttribute) });
            Device.SetIdiom(TargetIdiom.Desktop);
            DependencyService.Register<ISystemResourcesProvider, Platform.UWP.SystemResourcesProvider>();
        }

        // Flags set before Init turn on the platform's experimental features.
        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

        // The screen the window takes (Windows.Graphics.Display), in raw and in view pixels.
        class Screen : DeviceInfo
        {
            readonly Windows.Graphics.Display.DisplayInformation display = Windows.Graphics.Display.DisplayInformation.GetForCurrentView();
            public override Size PixelScreenSize => new Size(display.ScreenWidthInRawPixels, display.ScreenHeightInRawPixels);
            public override Size ScaledScreenSize => new Size(display.ScreenWidthInRawPixels / ScalingFactor, display.ScreenHeightInRawPixels / ScalingFactor);
            public override double ScalingFactor => display.RawPixelsPerViewPixel;
        }
    }
}
