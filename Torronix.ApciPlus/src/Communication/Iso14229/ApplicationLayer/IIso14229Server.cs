/*
 * Exposes one method per ISO 14229 diagnostic service. Services that return data give it as byte
 * arrays, and the identifiers for data, routines and input/output control are 16-bit values.
 */
using Torronix.ApciPlus.Architecture.Commands;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer
{
    public interface IIso14229Server
    {
        void ClearDiagnosticInformation(Dtc groupOfDtc);
        void DiagnosticSessionControl(SessionType sessionType);
        void EcuReset(ECUResetSubfunction subfunction);
        byte[] InputOutputControlByIdentifier(ushort identifier, ControlAction controlAction, byte[] data);
        byte[] ReadDataByIdentifier(ushort identifier);
        ReadDTCInformation.DTCByStatusMaskConfirmParams ReportDtcByStatusMask(DtcStatusByte statusMask);
        byte[] RoutineControl(ushort identifier, RoutineControlType routineControlType, byte[] data);
        /// <summary>
        /// The seed and key calls take the same securityLevel byte, and a SecurityAccessLevel value
        /// fits in it directly.
        /// </summary>
        byte[] SecurityAccessRequestSeed(byte securityLevel);
        void SecurityAccessSendKey(byte securityLevel, byte[] key);
        void WriteDataByIdentifier(ushort identifier, byte[] data);
    }
}
