using System;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

namespace Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer
{
    // The object used for accessing ISO 14229 and also ISO 15765.
    public interface IDiagnosticServices : IIso14229, IDisposable
    {
        // Stops any running automatic session handling (e.g. keep-alive messaging).
        void StopAllSessionHandlers();

        // Can be used to temporarily override the settings provided when the connection to the ECU was established.
        TimingParameters SetTiming(TimingParameters param);
        // Can be used to query the current timing parameters.
        TimingParameters GetTiming();

        /// <summary>
        /// Turns the automatic session handling controlled by StopAllSessionHandlers on or off.
        /// </summary>
        bool AutomaticSessionHandling { get; set; }
        bool AutomaticFlowControl { get; set; }

        /// <summary>
        /// Upper limit on physical requests that may be outstanding at the same time.
        /// </summary>
        ushort SimultaneousPhysicalRequestsMax { get; set; }
        /// <summary>
        /// Pause in milliseconds between transmissions during link control.
        /// </summary>
        uint LinkControlTransmissionPauseMs { get; set; }
    }
}
