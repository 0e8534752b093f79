/*
 * Contract for querying one device by its IP text and getting back a VciDevice.
 */
using Torronix.Apis.VciService.Model;

namespace Torronix.Apis.VciService.Interfaces
{
    public interface IDeviceInquirer
    {
        VciDevice Inquire(string ip);
    }
}
