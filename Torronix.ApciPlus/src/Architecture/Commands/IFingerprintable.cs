/*
 * Lets a command such as IOnVehicleTestRun, IParameterUpdate or ISoftwareDownload carry a settable
 * fingerprint.
 */
namespace Torronix.ApciPlus.Architecture.Commands
{
    public interface IFingerprintable
    {
        Entities.IFingerprint Fingerprint { get; set; }
    }
}
