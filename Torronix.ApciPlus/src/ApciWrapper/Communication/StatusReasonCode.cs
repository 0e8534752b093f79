/*
 * Why an adapter port reports DSR down. Each code is recorded through SetDSRDown and read back by
 * the caller as the matching ApciDef.NoDsrReason.
 */
namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    internal enum StatusReasonCode : uint
    {
        /// <summary>
        /// The adapter reports the key off.
        /// </summary>
        DLL_DSR_KEY_OFF_DETECTED = (uint)ApciDef.NoDsrReason.ApciNoDsrReasonKeyOff,

        /// <summary>
        /// The driver gets no answer from the adapter (vehicle interface module).
        /// </summary>
        DLL_NOT_TALKING_TO_VIM = (uint)ApciDef.NoDsrReason.ApciNoDsrReasonHwNotResponding,

        /// <summary>
        /// The adapter reports no vehicle power.
        /// </summary>
        DLL_COMMUNICATION_OFF = (uint)ApciDef.NoDsrReason.ApciNoDsrReasonNoVehiclePower
    }
}
