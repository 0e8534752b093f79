/*
 * Lets shared code ask the platform for the device's MAC address.
 */
namespace BeldaRen.Interfaces
{
    public interface IDeviceMacAddress
    {
        string GetMacAddress();
    }
}
