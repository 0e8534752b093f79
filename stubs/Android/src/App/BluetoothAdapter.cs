// Stands in for the Android platform API (Android.Bluetooth.BluetoothAdapter).
namespace Android.Bluetooth
{
    /// <summary>
    /// The device's Bluetooth radio. Here the battery analyser is reached through the host's
    /// Bluetooth service, so the radio counts as switched on.
    /// </summary>
    public partial class BluetoothAdapter
    {
        private static readonly BluetoothAdapter defaultAdapter = new BluetoothAdapter();

        public static BluetoothAdapter DefaultAdapter
        {
            get { return defaultAdapter; }
        }

        public bool IsEnabled
        {
            get { return true; }
        }
    }
}
