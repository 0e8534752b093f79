/*
 * Builds the Tea2Plus parameters of a request from what its subtasks found: the metadata (with the
 * definition of the value), the bindings of each parameter in the nodes of the vehicle, and the
 * data read from the nodes. A parameter bound in several nodes gets one value when all of them
 * answer with the same data; otherwise the value of the first node is kept and a value conflict
 * that lists the parameter of each node is reported. Errors holds what the last call reported
 * without throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class ParameterBuilder
    {
        private readonly bool abortOnError;
        private readonly IVehicle vehicle;

        public ParameterBuilder(bool abortOnError, IVehicle vehicle, IParameterDataSource parameterDataSource)
        {
            this.abortOnError = abortOnError;
            this.vehicle = vehicle;
        }

        public IDictionary<string, IParameterMetadata> MetaDatas { get; set; }

        public IDictionary<string, IList<IParameterBinding>> Bindings { get; set; }

        public IDictionary<Tea2PlusNode, ReadNodeDataResult> ValueResults { get; set; }

        /// <summary>
        /// The errors the last GetParameter or TryCreateParameter call reported.
        /// </summary>
        public List<ParameterException> Errors { get; private set; } = new List<ParameterException>();

        public Tea2PlusParameter GetParameterWithOnlyDefinition(string code, bool areTextsTranslated)
        {
            Errors = new List<ParameterException>();
            return new Tea2PlusParameter(code, GetMetadata(code), areTextsTranslated);
        }

        /// <summary>
        /// The parameter with its bindings and, when readValue, its value from the data read.
        /// </summary>
        public Tea2PlusParameter GetParameter(string code, bool readValue)
        {
            Errors = new List<ParameterException>();
            Tea2PlusParameter parameter = CreateBoundParameter(code);
            if (readValue)
            {
                SetValue(parameter, true);
            }

            return parameter;
        }

        /// <summary>
        /// As GetParameter, but null while the data of some node the parameter is bound in has not
        /// been read yet.
        /// </summary>
        public Tea2PlusParameter TryCreateParameter(string code, bool readValue)
        {
            Errors = new List<ParameterException>();
            if (MetaDatas == null || !MetaDatas.ContainsKey(code) || Bindings == null || !Bindings.ContainsKey(code))
            {
                return null;
            }

            Tea2PlusParameter parameter = CreateBoundParameter(code);
            if (readValue && parameter.SourceNodesAndBindings.Any(kvp => GetData(FindNode(kvp.Key), kvp.Value) == null))
            {
                return null;
            }

            if (readValue)
            {
                SetValue(parameter, true);
            }

            return parameter;
        }

        private IParameterMetadata GetMetadata(string code)
        {
            IParameterMetadata metadata;
            if (MetaDatas == null || !MetaDatas.TryGetValue(code, out metadata))
            {
                throw new ParameterException(new Tea2PlusParameterId(code), new KeyNotFoundException(string.Format("No definition of parameter {0}.", code)));
            }

            return metadata;
        }

        private Tea2PlusParameter CreateBoundParameter(string code)
        {
            var parameter = new Tea2PlusParameter(code, GetMetadata(code), false);
            IList<IParameterBinding> bindings;
            if (Bindings != null && Bindings.TryGetValue(code, out bindings))
            {
                foreach (IParameterBinding binding in bindings)
                {
                    foreach (Tea2PlusNode node in vehicle.Nodes.OfType<Tea2PlusNode>().Where(n => n.MswPartnumber == binding.Msw))
                    {
                        parameter.AddSourceNode(node.Id, binding);
                    }
                }
            }

            return parameter;
        }

        private Tea2PlusNode FindNode(ITea2PlusNodeId nodeId)
        {
            return vehicle.Nodes.OfType<Tea2PlusNode>().FirstOrDefault(n => n.Id.Equals(nodeId));
        }

        /// <summary>
        /// Gives the parameter the value of the first node that answered and reports the nodes
        /// that did not answer or answered otherwise.
        /// </summary>
        private void SetValue(Tea2PlusParameter parameter, bool throwWithoutValue)
        {
            var valueRecord = parameter.Value as Tea2PlusValueRecord;
            var nodeParameters = new Dictionary<INodeId, IParameter>();
            byte[] firstData = null;
            bool conflict = false;
            foreach (KeyValuePair<ITea2PlusNodeId, IParameterBinding> nodeAndBinding in parameter.SourceNodesAndBindings)
            {
                byte[] data = GetData(FindNode(nodeAndBinding.Key), nodeAndBinding.Value);
                if (data == null)
                {
                    Errors.Add(new ParameterNodeException(parameter.Id, nodeAndBinding.Key,
                                                          new InvalidOperationException(string.Format("No data of parameter {0} was read from node {1}.", parameter.Id, nodeAndBinding.Key))));
                    continue;
                }

                DataLayout layout = GetLayout(nodeAndBinding.Value);
                var nodeParameter = new Tea2PlusParameter(parameter.Id.Code, parameter.Metadata, false);
                nodeParameter.AddSourceNode(nodeAndBinding.Key, nodeAndBinding.Value);
                (nodeParameter.Value as Tea2PlusValueRecord)?.SetData(data, layout);
                nodeParameter.RawData = data;
                nodeParameter.RawDataLayout = layout;
                nodeParameters.Add(nodeAndBinding.Key, nodeParameter);
                parameter.nodeParameters[nodeAndBinding.Key] = nodeParameter;
                if (firstData == null)
                {
                    firstData = data;
                    valueRecord?.SetData(data, layout);
                    parameter.RawData = data;
                    parameter.RawDataLayout = layout;
                }
                else if (!firstData.SequenceEqual(data))
                {
                    conflict = true;
                }
            }

            parameter.ResetChanged();
            if (conflict)
            {
                Errors.Add(new ParameterException(parameter.Id, new ParameterValueConflictException(nodeParameters)));
            }

            if (firstData == null && throwWithoutValue && parameter.SourceNodesAndBindings.Count > 0)
            {
                ParameterException error = Errors.FirstOrDefault() ??
                                           new ParameterException(parameter.Id, new InvalidOperationException(string.Format("No data of parameter {0} was read.", parameter.Id)));
                Errors.Remove(error);
                throw error;
            }

            if (abortOnError && Errors.Count > 0)
            {
                throw Errors[0];
            }
        }

        /// <summary>
        /// The data of the parameter read from node: the data of its data identifier, or its part
        /// of a memory range read; null when nothing was read.
        /// </summary>
        private byte[] GetData(Tea2PlusNode node, IParameterBinding binding)
        {
            ReadNodeDataResult nodeData;
            if (node == null || ValueResults == null || !ValueResults.TryGetValue(node, out nodeData) || nodeData == null)
            {
                return null;
            }

            IDIDParameterBinding didBinding = binding.GetDIDBinding();
            if (binding.CurrentReadAccessType != ParameterAccessType.Address && didBinding != null)
            {
                byte[] data;
                return nodeData.DataIdentifierResult?.Results != null && nodeData.DataIdentifierResult.Results.TryGetValue(didBinding.DataIdentifier, out data)
                           ? data
                           : null;
            }

            IAddressParameterBinding addressBinding = binding.GetAddressBinding();
            if (addressBinding == null || nodeData.MemoryRangeResult?.Results == null)
            {
                return null;
            }

            Tea2PlusMemoryRange range = Tea2PlusMemoryRange.GetTea2PlusMemoryRange(addressBinding.MemoryRange);
            foreach (KeyValuePair<Tea2PlusMemoryRange, byte[]> read in nodeData.MemoryRangeResult.Results)
            {
                if (read.Key.Contains(range))
                {
                    var data = new byte[range.Size];
                    Array.Copy(read.Value, (int)(range.MemoryAddress.Address - read.Key.MemoryAddress.Address), data, 0, (int)range.Size);
                    return data;
                }
            }

            return null;
        }

        private static DataLayout GetLayout(IParameterBinding binding)
        {
            IDIDParameterBinding didBinding = binding.GetDIDBinding();
            if (binding.CurrentReadAccessType != ParameterAccessType.Address && didBinding != null)
            {
                return new DataLayout(didBinding.IsBigEndian);
            }

            IAddressParameterBinding addressBinding = binding.GetAddressBinding();
            return new DataLayout(addressBinding.IsBigEndian, addressBinding.Alignment2, addressBinding.Alignment4,
                                  addressBinding.Alignment8, addressBinding.StructAlignment);
        }
    }
}
