/*
 * Connection kinds a device can report, which SlpParser matches by name regardless of case.
 */
namespace Torronix.Apis.VciService.Model
{
    public enum ConnectionType
    {
        Infra,
        Ap,
        Direct,
        Usb
    }
}
