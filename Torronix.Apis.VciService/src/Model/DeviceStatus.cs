/*
 * Device states, which SlpParser accepts by name in any case or by their numbers 0 to 5.
 */
namespace Torronix.Apis.VciService.Model
{
    public enum DeviceStatus
    {
        Booting,
        Idle,
        Update,
        Diagnosis,
        Selfdiag,
        Authenticated
    }
}
