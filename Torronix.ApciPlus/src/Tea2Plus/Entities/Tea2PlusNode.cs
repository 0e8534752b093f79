/*
 * A Tea2Plus node (ECU) on the vehicle network, identified by its physical address. It carries the
 * MSW part number and node name it was found or created with, the identification read from it, and
 * the parameters, faults, fingerprints and tests that results fill into it. Two nodes are equal
 * when their ids are, so a node built again from the same address finds the same entry in a
 * dictionary.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    [Serializable]
    public class Tea2PlusNode : INodeEx
    {
        private readonly ParameterDictionary parameters = new ParameterDictionary();
        private readonly FaultDictionary faults = new FaultDictionary();
        private readonly List<IFingerprints> fingerprints = new List<IFingerprints>();
        private readonly TestDictionary tests = new TestDictionary();

        public Tea2PlusNode(ITea2PlusNodeId nodeId)
        {
            Id = nodeId as Tea2PlusNodeId ?? new Tea2PlusNodeId(nodeId.PhysicalAddress);
            MaximumResetTimes = new MaximumResetTimes();
        }

        public Tea2PlusNode(string mswPartnumber, INodeName nodeName, ushort physicalAddress)
            : this(new Tea2PlusNodeId(physicalAddress))
        {
            MswPartnumber = mswPartnumber;
            NodeName = nodeName;
        }

        public Tea2PlusNode(Tea2PlusNode other)
            : this(other.Id)
        {
            MswPartnumber = other.MswPartnumber;
            NodeName = other.NodeName?.Clone();
            Identification = other.Identification?.Clone();
            MaximumResetTimes = new MaximumResetTimes(other.MaximumResetTimes);
            FaultCount = other.FaultCount;
        }

        public Tea2PlusNodeId Id { get; private set; }

        INodeId INode.Id => Id;

        public string MswPartnumber { get; set; }

        /// <summary>
        /// The node name given at creation, else the one read into the identification.
        /// </summary>
        public INodeName NodeName
        {
            get { return nodeName ?? Identification?.NodeName; }
            set { nodeName = value; }
        }

        private INodeName nodeName;

        public IEcuIdentification Identification { get; set; }

        /// <summary>
        /// How long the node may take to come back after a reset.
        /// </summary>
        public MaximumResetTimes MaximumResetTimes { get; set; }

        public IList<IParameter> Parameters => parameters;

        public IList<IFingerprints> Fingerprints => fingerprints;

        public IList<IFault> Faults => faults;

        public ushort FaultCount { get; set; }

        public IList<IOnVehicleTest> Tests => tests;

        public IParameterContext ParameterContext { get; set; }

        public object Clone()
        {
            return new Tea2PlusNode(this);
        }

        public void Fill(IParameterResults results)
        {
            results.Fill(this);
        }

        public void Fill(IFaultResults result)
        {
            result.Fill(this);
        }

        public void Fill(IFaultCountResults results)
        {
            results.Fill(this);
        }

        public void Fill(IOnVehicleTestRequestResults results)
        {
            results.Fill(this);
        }

        public void Fill(IOnVehicleTestRunResults results)
        {
            results.Fill(this);
        }

        public void Fill(IParameterControlResults results)
        {
            results.Fill(this);
        }

        public void Fill(IFingerprintResults results)
        {
            results.Fill(this);
        }

        public IList<IParameter> GetChanges()
        {
            var changed = new List<IParameter>();
            foreach (IParameter parameter in parameters)
            {
                if (parameter.Changed)
                {
                    changed.Add(parameter);
                }
            }

            return changed;
        }

        public void CommitChanges()
        {
            foreach (IParameter parameter in parameters)
            {
                parameter.ResetChanged();
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as Tea2PlusNode;
            return other != null && Id.Equals(other.Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(MswPartnumber)
                       ? Id.ToHexString()
                       : string.Format("{0} ({1})", Id.ToHexString(), MswPartnumber);
        }
    }
}
