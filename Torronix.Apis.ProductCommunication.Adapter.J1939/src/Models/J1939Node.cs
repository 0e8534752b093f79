/*
 * Represents a J1939 node identified only by its source address byte, with empty per-instance
 * lists for parameters, fingerprints, faults and tests. Caption, part number and parameter context
 * can be set freely. Cloning, every Fill overload, GetChanges and CommitChanges throw
 * NotSupportedException, so content reaches the node only through its lists and setters.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class J1939Node : IJ1939Node
    {
        public IList<IParameter> Parameters { get; } = new List<IParameter>();

        public IList<IFingerprints> Fingerprints { get; } = new List<IFingerprints>();

        public IList<IFault> Faults { get; } = new List<IFault>();

        public IList<IOnVehicleTest> Tests { get; } = new List<IOnVehicleTest>();

        public J1939Node(byte sa)
        {
            // The id is created once here and never replaced, so Id and SA stay consistent for the
            // node's lifetime.
            j1939NodeId = new J1939NodeId(sa);
        }

        public INodeId Id => j1939NodeId;

        public byte SA => j1939NodeId.SA;

        public string SACaption { get; set; }

        public string MswPartnumber { get; set; }

        public IParameterContext ParameterContext { get; set; }

        /// <summary>
        /// The count is always derived from Faults and assignments are ignored. Because the cast to
        /// ushort is unchecked by default, a count above 65535 wraps.
        /// </summary>
        public ushort FaultCount { get { return (ushort)Faults.Count; } set { } }

        public object Clone() => throw new NotSupportedException();

        public void Fill(IParameterResults results) => throw new NotSupportedException();

        public void Fill(IFaultResults result) => throw new NotSupportedException();

        public void Fill(IFaultCountResults results) => throw new NotSupportedException();

        public void Fill(IOnVehicleTestRequestResults results) => throw new NotSupportedException();

        public void Fill(IOnVehicleTestRunResults results) => throw new NotSupportedException();

        public void Fill(IParameterControlResults results) => throw new NotSupportedException();

        public IList<IParameter> GetChanges() => throw new NotSupportedException();

        public void CommitChanges() => throw new NotSupportedException();

        public void Fill(IFingerprintResults results) => throw new NotSupportedException();

        private readonly IJ1939NodeId j1939NodeId;
    }
}
