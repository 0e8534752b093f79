namespace Torronix.ApciPlus.Architecture.Commands.FingerprintRequest
{
    /// <summary>
    /// Category of classes that provide information associated with request _fingerprints_
    /// 
    /// Fingerprints are methods of checking the integrity of a vehicle. 
    /// </summary>
    class NamespaceDoc
    {
    }
}
