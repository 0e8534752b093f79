/*
 * Extends a fault with its Tea2Plus fault ID, node ID, DTC and status byte, inactive flags,
 * caption and failure-type texts with translated flags, status-byte captions, snapshots and
 * extended data. The fault ID interface itself pairs a node ID with a DTC.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    public interface IFaultEx : IFault
    {
        bool Equals(IFaultEx other);
		ITea2PlusFaultId Id { get; }
        ITea2PlusNodeId NodeId { get; }

        Dtc Dtc { get; }
        DtcStatusByte DtcStatusByte { get; }
        Status Status { get; }
        bool IsInactiveHealed { get; }
        bool IsInactiveRecent { get; }

        string Doid { get; }
        bool CaptionAreTextsTranslated { get; }
        string Caption { get; }
        bool FailureTypeByteTranslatedTextsAreTextsTranslated { get; }
        string DtcFailureTypeByteTranslatedTexts { get; set; }
        bool DtcStatusByteCaptionsAreTextsTranslated { get; }

        IDictionary<DtcStatusByte, string> DtcStatusByteCaptions { get; set; }
        /// <summary>
        /// Keyed by DtcStatusByte like DtcStatusByteCaptions, but with no setter in this interface.
        /// </summary>
        IDictionary<DtcStatusByte, string> ActiveDtcStatusFlags { get; }
        ISnapshots Snapshots { get; }
        IExtendedDatas ExtendedDatas { get; }
    }

    public interface ITea2PlusFaultId : IFaultId
    {
        ITea2PlusNodeId NodeId { get; }
		Dtc Dtc { get; }
    }
}
