// Stands in for Xamarin.Essentials' DeviceInfo and DevicePlatform: the app runs as on Android.
namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        /// <summary>
        /// Fixed to Android here; Xamarin.Essentials reports the platform actually running.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public readonly struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.name == right.name;

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => left.name != right.name;
    }
}
