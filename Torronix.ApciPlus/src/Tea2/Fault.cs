/*
 * A fault a Tea2 (J1587) ECU reported: PID, SID, PPID or PSID with its identifier and FMI, whether
 * it is active, how often it occurred, and, when the ECU keeps them, the first and last time it
 * occurred. Two faults are the same when MID, type, identifier and FMI are.
 */
using System;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Tea2
{
    [Serializable]
    public class FaultId : IFaultId, IEquatable<FaultId>
    {
        public FaultId(ITea2NodeId nodeId, FaultType faultType, short identifier, byte fmi)
        {
            NodeId = nodeId;
            FaultType = faultType;
            Identifier = identifier;
            Fmi = fmi;
        }

        public ITea2NodeId NodeId { get; }

        public FaultType FaultType { get; }

        public short Identifier { get; }

        public byte Fmi { get; }

        public bool Equals(FaultId other)
        {
            return other != null && Equals(NodeId, other.NodeId) && FaultType == other.FaultType && Identifier == other.Identifier && Fmi == other.Fmi;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FaultId);
        }

        public override int GetHashCode()
        {
            return (NodeId?.GetHashCode() ?? 0) ^ ((int)FaultType << 24) ^ (Identifier << 8) ^ Fmi;
        }

        public override string ToString()
        {
            return $"{NodeId} {FaultType} {Identifier} FMI {Fmi}";
        }
    }

    [Serializable]
    public class Fault : IFault
    {
        private readonly FaultId id;

        public Fault(ITea2NodeId nodeId, ApciDef.FaultCode faultCode)
        {
            id = new FaultId(nodeId, (FaultType)faultCode.type, faultCode.identifier, faultCode.fmi);
            Active = faultCode.active;
            Counter = faultCode.countIncluded != 0 ? faultCode.counter : (byte?)null;
            TimesIncluded = faultCode.timesIncluded != 0;
            FirstYear = faultCode.firstYear;
            FirstMonth = faultCode.firstMonth;
            FirstDay = faultCode.firstDay;
            FirstHour = faultCode.firstHour;
            FirstMinute = faultCode.firstMinute;
            LastYear = faultCode.lastYear;
            LastMonth = faultCode.lastMonth;
            LastDay = faultCode.lastDay;
            LastHour = faultCode.lastHour;
            LastMinute = faultCode.lastMinute;
        }

        private Fault(Fault other)
        {
            id = other.id;
            Active = other.Active;
            Counter = other.Counter;
            TimesIncluded = other.TimesIncluded;
            FirstYear = other.FirstYear;
            FirstMonth = other.FirstMonth;
            FirstDay = other.FirstDay;
            FirstHour = other.FirstHour;
            FirstMinute = other.FirstMinute;
            LastYear = other.LastYear;
            LastMonth = other.LastMonth;
            LastDay = other.LastDay;
            LastHour = other.LastHour;
            LastMinute = other.LastMinute;
        }

        public IFaultId Id => id;

        public ITea2NodeId NodeId => id.NodeId;

        public FaultType FaultType => id.FaultType;

        public short Identifier => id.Identifier;

        public byte Fmi => id.Fmi;

        /// <summary>
        /// 1 while the fault is active, 0 when it is not.
        /// </summary>
        public byte Active { get; }

        /// <summary>
        /// How often the fault occurred, when the ECU counts it.
        /// </summary>
        public byte? Counter { get; }

        /// <summary>
        /// Whether the ECU gave the first and last time of the fault.
        /// </summary>
        public bool TimesIncluded { get; }

        public byte FirstYear { get; }

        public byte FirstMonth { get; }

        public byte FirstDay { get; }

        public byte FirstHour { get; }

        public byte FirstMinute { get; }

        public byte LastYear { get; }

        public byte LastMonth { get; }

        public byte LastDay { get; }

        public byte LastHour { get; }

        public byte LastMinute { get; }

        public object Clone()
        {
            return new Fault(this);
        }

        public override bool Equals(object obj)
        {
            return obj is Fault other && id.Equals(other.id);
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        public override string ToString()
        {
            return $"{id} {(Active == 1 ? "active" : "inactive")}";
        }
    }
}
