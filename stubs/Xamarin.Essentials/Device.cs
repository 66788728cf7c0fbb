// Stands in for Xamarin.Essentials DeviceDisplay and DeviceInfo, whose netstandard build has no
// platform part. This machine is a desktop with one fixed 1920x1080 landscape display.
using System;

namespace Xamarin.Essentials
{
    public enum DisplayOrientation { Unknown, Portrait, Landscape }

    public enum DeviceIdiom { Unknown, Phone, Tablet, Desktop, TV, Watch }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo) => DisplayInfo = displayInfo;
        public DisplayInfo DisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }

        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1920, 1080, 1, DisplayOrientation.Landscape);

        // The display never changes, so no handler is ever called.
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }

    public static class DeviceInfo
    {
        public static DeviceIdiom Idiom => DeviceIdiom.Desktop;
    }
}
