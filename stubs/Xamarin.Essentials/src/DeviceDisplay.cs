// Stands in for Xamarin.Essentials' DeviceDisplay and DisplayInfo: a phone display 1080 pixels wide.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width)
        {
            Width = width;
        }

        public double Width { get; }
    }
}
