using System;

namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer
{
    /// <summary>
    /// The object used for accessing the emission-related (OBD) services of ISO 15031-5.
    /// </summary>
    public interface IEmissionsRelatedDiagnosticServices : IIso15031, IDisposable
    {
    }
}
