// Stands in for the Android platform API (Android.Provider.Settings).
namespace Android.Provider
{
    public static partial class Settings
    {
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
    }
}
