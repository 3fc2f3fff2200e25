// Stand-in for the Xamarin.Essentials package: DeviceDisplay, for the fixed landscape screen of
// a desktop.
using System;

namespace Xamarin.Essentials
{
    public enum DisplayOrientation
    {
        Unknown,
        Portrait,
        Landscape
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, DisplayOrientation orientation)
        {
            Width = width;
            Height = height;
            Orientation = orientation;
        }

        public double Width { get; }

        public double Height { get; }

        public DisplayOrientation Orientation { get; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo)
        {
            DisplayInfo = displayInfo;
        }

        public DisplayInfo DisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                // Always 1920 by 1080 landscape here, whereas Xamarin.Essentials reports the
                // device's actual display size, density and rotation.
                return new DisplayInfo(1920, 1080, DisplayOrientation.Landscape);
            }
        }

        /// <summary>
        /// The desktop display never turns, so this is never raised.
        /// </summary>
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged
        {
            add
            {
            }
            remove
            {
            }
        }
    }
}
