/*
 * A fault (DTC) that a Tea2Plus node reported: the DTC with its status byte, the status derived
 * from it, the diagnostic object (DOID) and captions from the data sources, and the extended data
 * records read for it. Two faults are the same when node and DTC are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    [Serializable]
    public class Tea2PlusFaultId : ITea2PlusFaultId, IEquatable<Tea2PlusFaultId>
    {
        public Tea2PlusFaultId(ITea2PlusNodeId nodeId, Dtc dtc)
        {
            NodeId = nodeId;
            Dtc = dtc;
        }

        public ITea2PlusNodeId NodeId { get; }

        public Dtc Dtc { get; }

        public bool Equals(Tea2PlusFaultId other)
        {
            return other != null && Equals(NodeId, other.NodeId) && Dtc.HighByte == other.Dtc.HighByte
                   && Dtc.MiddleByte == other.Dtc.MiddleByte && Dtc.FailureTypeByte == other.Dtc.FailureTypeByte;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Tea2PlusFaultId);
        }

        public override int GetHashCode()
        {
            return (NodeId?.GetHashCode() ?? 0) ^ (Dtc.HighByte << 16 | Dtc.MiddleByte << 8 | Dtc.FailureTypeByte);
        }

        public override string ToString()
        {
            return $"{NodeId} {Dtc}";
        }
    }

    [Serializable]
    public class Tea2PlusFault : IFaultEx
    {
        private readonly Tea2PlusFaultId id;

        public Tea2PlusFault(ITea2PlusNodeId nodeId, Dtc dtc, DtcStatusByte statusByte)
        {
            id = new Tea2PlusFaultId(nodeId, dtc);
            DtcStatusByte = statusByte;
            ExtendedDatas = new ExtendedDatas();
        }

        public ITea2PlusFaultId Id => id;

        IFaultId IFault.Id => id;

        public ITea2PlusNodeId NodeId => id.NodeId;

        public Dtc Dtc => id.Dtc;

        public DtcStatusByte DtcStatusByte { get; }

        /// <summary>
        /// Active while the test fails; a confirmed fault that no longer fails is healed; a fault
        /// that is only pending is pending.
        /// </summary>
        public Status Status
        {
            get
            {
                if ((DtcStatusByte & DtcStatusByte.TestFailed) != 0)
                {
                    return Status.Active;
                }

                if ((DtcStatusByte & DtcStatusByte.ConfirmedDtc) != 0)
                {
                    return Status.Healed;
                }

                return (DtcStatusByte & DtcStatusByte.PendingDtc) != 0 ? Status.Pending : Status.Inactive;
            }
        }

        /// <summary>
        /// Confirmed, not failing now and not failed since the last clear (TestFailedSinceLastClear
        /// not set).
        /// </summary>
        public bool IsInactiveHealed => Status == Status.Healed && (DtcStatusByte & DtcStatusByte.TestFailedSinceLastClear) == 0;

        /// <summary>
        /// Not failing now, but failed in this operation cycle.
        /// </summary>
        public bool IsInactiveRecent => Status != Status.Active && (DtcStatusByte & DtcStatusByte.TestFailedThisOperationCycle) != 0;

        public string Doid { get; internal set; }

        public bool CaptionAreTextsTranslated { get; internal set; }

        public string Caption { get; internal set; }

        public bool FailureTypeByteTranslatedTextsAreTextsTranslated { get; internal set; }

        public string DtcFailureTypeByteTranslatedTexts { get; set; }

        public bool DtcStatusByteCaptionsAreTextsTranslated { get; internal set; }

        public IDictionary<DtcStatusByte, string> DtcStatusByteCaptions { get; set; }

        /// <summary>
        /// The captions of the status bits that are set in this fault's status byte.
        /// </summary>
        public IDictionary<DtcStatusByte, string> ActiveDtcStatusFlags =>
            DtcStatusByteCaptions?.Where(c => c.Key != DtcStatusByte.None && c.Key != DtcStatusByte.All && (DtcStatusByte & c.Key) == c.Key)
                                  .ToDictionary(c => c.Key, c => c.Value);

        public ISnapshots Snapshots { get; internal set; }

        public IExtendedDatas ExtendedDatas { get; internal set; }

        public bool Equals(IFaultEx other)
        {
            return other != null && id.Equals(other.Id as Tea2PlusFaultId);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IFaultEx);
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        public object Clone()
        {
            return new Tea2PlusFault(NodeId, Dtc, DtcStatusByte)
            {
                Doid = Doid,
                CaptionAreTextsTranslated = CaptionAreTextsTranslated,
                Caption = Caption,
                FailureTypeByteTranslatedTextsAreTextsTranslated = FailureTypeByteTranslatedTextsAreTextsTranslated,
                DtcFailureTypeByteTranslatedTexts = DtcFailureTypeByteTranslatedTexts,
                DtcStatusByteCaptionsAreTextsTranslated = DtcStatusByteCaptionsAreTextsTranslated,
                DtcStatusByteCaptions = DtcStatusByteCaptions,
                Snapshots = Snapshots,
                ExtendedDatas = ExtendedDatas?.Clone()
            };
        }

        public override string ToString()
        {
            return $"{Id} status 0x{(byte)DtcStatusByte:X2}{(Doid != null ? " " + Doid : string.Empty)}";
        }
    }
}
