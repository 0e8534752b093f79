namespace Torronix.ApciPlus.ApciWrapper
{
    /// <summary>
    /// Provides wrappers around the ApciDll and multiplexing between IVT and CVI versions of the ApciPlus dll.
    /// <p>
    /// This namespace currently only serves as a place holder for documentation purposes, as namespaces can't be documented in any other way.
    /// </p>
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
