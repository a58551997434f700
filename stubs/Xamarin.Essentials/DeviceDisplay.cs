// Stand-in for Xamarin.Essentials (UWP): the main display as the host's DisplayInformation gives it.
using System;
using Windows.Graphics.Display;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var display = DisplayInformation.GetForCurrentView();
                return new DisplayInfo(display.ScreenWidthInRawPixels, display.ScreenHeightInRawPixels, display.RawPixelsPerViewPixel);
            }
        }

        // The stand-in's display never changes.
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }

    /// <summary>
    /// Holds only width, height and density, unlike Xamarin.Essentials, whose DisplayInfo also
    /// gives orientation and rotation.
    /// </summary>
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo) { DisplayInfo = displayInfo; }

        public DisplayInfo DisplayInfo { get; }
    }
}
