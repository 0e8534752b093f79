namespace Torronix.ApciPlus.Architecture.Commands.FingerprintRequest
{
    /// <summary>
    /// Filter that chooses which fingerprints a fingerprint request reads.
    /// </summary>
    public interface IFingerprintFilter : IFilter
    {
    }
}
