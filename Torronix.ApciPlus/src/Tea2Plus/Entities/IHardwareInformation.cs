/*
 * Hardware facts: maximum reset times and whether DoIP is supported.
 */
namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    public interface IHardwareInformation
    {
        MaximumResetTimes MaximumResetTimes { get; }
		bool IsDoipSupported { get; }
    }
}
