/*
 * Vehicle power as the adapter reports it in its hardware status.
 */
namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    internal enum TorronixAdapterPowerState
    {
        PowerUnknown,
        PowerOn,
        PowerOff
    }
}
