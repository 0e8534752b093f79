/*
 * Notification that pairs an event kind with the device it concerns. Both values come in through
 * the constructor and stay publicly settable afterwards.
 */
namespace Torronix.Apis.VciService.Model
{
    public class DeviceEvent
    {

        public DeviceEvent(DeviceEventType deviceEventType, IVciDevice vciDevice)
        {
            DeviceEventType = deviceEventType;
            VciDevice = vciDevice;
        }

        public IVciDevice VciDevice { get; set; }

        public DeviceEventType DeviceEventType { get; set; }
    }
}
