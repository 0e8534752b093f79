using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ApciPlusTest")]

// ReSharper disable once CheckNamespace
namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle
{
    /// <summary> Namespace documentation. </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    internal class NamespaceDoc
    {
    }
}
