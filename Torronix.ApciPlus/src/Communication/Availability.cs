/*
 * Result of IAdapter.Ping and of IAdapterStatus.Availability: available, unavailable or busy.
 */
namespace Torronix.ApciPlus.Communication
{
    public enum Availability
    {
        Available,
        Unavailable,
        Busy
    }
}
