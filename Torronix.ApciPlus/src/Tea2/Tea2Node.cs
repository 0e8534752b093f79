/*
 * A Tea2 (J1587) node, identified by its MID. Its identification (components, serial number...)
 * comes from the MID information of the driver; the MSW and DS1 part numbers are read from it.
 * Results fill parameters, faults, fingerprints and tests into the node. Two nodes are equal when
 * their MIDs are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Tea2.Entities;

namespace Torronix.ApciPlus.Tea2
{
    [Serializable]
    public class Tea2Node : ITea2Node
    {
        /// <summary>
        /// Created once per node and handed out through the IList properties, so results fill these
        /// collections in place.
        /// </summary>
        private readonly ParameterDictionary parameters = new ParameterDictionary();
        private readonly FaultDictionary faults = new FaultDictionary();
        private readonly List<IFingerprints> fingerprints = new List<IFingerprints>();
        private readonly TestDictionary tests = new TestDictionary();

        public Tea2Node(byte mid)
        {
            Id = new Tea2NodeId(mid);
            Identification = new EcuIdentification();
        }

        /// <summary>
        /// Takes both the MID and the identification from the driver's MidInfo, while the byte
        /// constructor starts from a default EcuIdentification.
        /// </summary>
        public Tea2Node(ApciDef.MidInfo midInfo)
        {
            Id = new Tea2NodeId(midInfo.mid);
            Identification = new EcuIdentification(midInfo);
        }

        /// <summary>
        /// Used by Clone: the id is cloned and Identification refers to the same object, but the
        /// copy's parameter, fault, fingerprint and test lists start empty and ParameterContext is
        /// not carried over.
        /// </summary>
        private Tea2Node(Tea2Node other)
        {
            Id = other.Id.Clone();
            Identification = other.Identification;
            MidCaption = other.MidCaption;
            FaultCount = other.FaultCount;
        }

        public ITea2NodeId Id { get; private set; }

        INodeId INode.Id => Id;

        public byte Mid => Id.Mid;

        public IEcuIdentification Identification { get; set; }

        public string MswPartnumber => PartNumberOf(ModuleType.MSW);

        public string Ds1Partnumber => PartNumberOf(ModuleType.DS1);

        /// <summary>
        /// The caption of the MID, when it was asked for.
        /// </summary>
        public string MidCaption { get; set; }

        /// <summary>
        /// Null when Identification or its Components is null, or when no component of that module
        /// type is found; otherwise the part number of the first one GetSameModuleType gives.
        /// </summary>
        private string PartNumberOf(ModuleType moduleType)
        {
            return Identification?.Components?.GetSameModuleType(moduleType).Select(c => c.PartNumber).FirstOrDefault();
        }

        public IList<IParameter> Parameters => parameters;

        public IList<IFingerprints> Fingerprints => fingerprints;

        public IList<IFault> Faults => faults;

        public ushort FaultCount { get; set; }

        public IList<IOnVehicleTest> Tests => tests;

        public IParameterContext ParameterContext { get; set; }

        public object Clone()
        {
            return new Tea2Node(this);
        }

        /// <summary>
        /// Each Fill overload passes the node to the results object, so the results type decides
        /// what it writes into the node.
        /// </summary>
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

        /// <summary>
        /// A parameter counts when SetChanged was called on it or its value record reports a
        /// changed value; the list is a snapshot, so a later CommitChanges does not alter it.
        /// </summary>
        public IList<IParameter> GetChanges()
        {
            return parameters.Where(p => p.Changed).ToList();
        }

        public void CommitChanges()
        {
            foreach (IParameter parameter in parameters)
            {
                parameter.ResetChanged();
            }
        }

        /// <summary>
        /// The MID with its caption and the part numbers of the node.
        /// </summary>
        public string ToLongString()
        {
            // With MID 128, caption Engine, MSW part number A and no DS1 part number this gives
            // 'MID 128 (Engine), MSW A, DS1 ', as string.Format writes null as empty; an empty
            // caption drops the parentheses.
            return string.Format("MID {0}{1}, MSW {2}, DS1 {3}", Mid,
                                 string.IsNullOrEmpty(MidCaption) ? string.Empty : " (" + MidCaption + ")",
                                 MswPartnumber, Ds1Partnumber);
        }

        /// <summary>
        /// Only the MID counts: two nodes with MID 128 are equal whatever their identification or
        /// filled data, and GetHashCode hashes the same id.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Tea2Node;
            return other != null && Id.Equals(other.Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Mid.ToString();
        }
    }
}
