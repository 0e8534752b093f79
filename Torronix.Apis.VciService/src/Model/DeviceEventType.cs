/*
 * Kinds of change reported for a device: connected, disconnected or status changed.
 */
namespace Torronix.Apis.VciService.Model
{
    public enum DeviceEventType
    {
        Connected,
        Disconnected,
        StatusChanged
    }
}
