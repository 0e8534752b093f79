using System.Runtime.CompilerServices;

// THis assembly access all internal elements. This means that there must not be any internal safety checks that relies on
// than no other assembly has access.
[assembly: InternalsVisibleTo("ApciPlusTest")]

// ReSharper disable once CheckNamespace
namespace Torronix.ApciPlus.Communication.ApplicationLayerBase
{
    /// <summary> Namespace documentation. </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    internal class NamespaceDoc
    {
    }
}
