/*
 * Models one diagnostic trouble code reported by a J1939 network node, holding the node, an
 * identity derived from the code, an active flag, a counter and two captions. The identity pairs
 * the code's FMI and SPN, and the counter is copied from the code once at construction. Equality
 * and hashing use only the identity, DtcStatus and the node, so faults differing only in counter,
 * captions or active flag compare equal. Every Equals overload and both operators end in the typed
 * comparison.
 */
using System.Diagnostics.CodeAnalysis;
using System;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class J1939Fault : IJ1939Fault, IEquatable<J1939Fault>
    {
        private readonly IJ1939Dtc dtc;
        private readonly bool isActive;

        public string FmiCaption { get; set; }

        public string Caption { get; set; }

        public byte Counter { get; }

        public J1939Fault(IJ1939NodeId nodeId, IJ1939Dtc dtc, bool isActive)
        {
            NodeId = nodeId ?? throw new ArgumentNullException(nameof(nodeId));
            this.dtc = dtc ?? throw new ArgumentNullException(nameof(dtc));
            this.isActive = isActive;
            Id = new J1939FaultId(dtc.Fmi, dtc.Spn);
            Counter = dtc.Counter;
        }

        public J1939Fault(IJ1939NodeId nodeId, IJ1939Dtc dtc, bool isActive, string fmiCaption, string caption)
            :this(nodeId, dtc, isActive)
        {
            this.FmiCaption = fmiCaption;
            this.Caption = caption;
        }

        public object Clone()
        {
            // Reuses the same node and code instances, so the clone derives its Id and Counter
            // again from that code.
            return new J1939Fault(NodeId, dtc, isActive, FmiCaption, Caption);
        }

        public IJ1939FaultId Id { get; }

        IFaultId IFault.Id => Id;

        public J1939Status DtcStatus { get; set; }

        public IJ1939NodeId NodeId { get; }

        public bool Equals(J1939Fault other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(Id, other.Id)
                   && DtcStatus == other.DtcStatus
                   && Equals(NodeId, other.NodeId);
        }

        public bool Equals(IJ1939Fault other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // The exact type check means an instance of a derived class never equals this one.
            if (other.GetType() != GetType()) return false;
            return Equals((J1939Fault)other);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((J1939Fault)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Id != null ? Id.GetHashCode() : 0);
                // Example: with an Id hash of 1, a status of 2 and a node hash of 3, the steps
                // give 1*397^2 = 399, then 399*397 = 158403, then ^3 = 158400; unchecked lets the
                // multiplication wrap instead of throwing.
                hashCode = (hashCode * 397) ^ (int)DtcStatus;
                hashCode = (hashCode * 397) ^ (NodeId != null ? NodeId.GetHashCode() : 0);
                return hashCode;
            }
        }

        [SuppressMessage("ReSharper", "ArrangeRedundantParentheses")]
        public static bool operator ==(J1939Fault left, J1939Fault right)
        {
            // This resolves to the static object.Equals, which returns true for two nulls and
            // false for one, and otherwise calls the override above.
            return Equals(left, right);
        }

        [SuppressMessage("ReSharper", "ArrangeRedundantParentheses")]
        public static bool operator !=(J1939Fault left, J1939Fault right)
        {
            return !Equals(left, right);
        }
    }
}
