using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ApciPlusTest")]

// ReSharper disable once CheckNamespace
namespace  Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer
{
    /// <summary> Namespace documentation. </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    internal class NamespaceDoc
    {
    }
}
