/*
 * What a parameter update wrote: per node the parameters written and how often the node was reset,
 * and the parameters that could not be written with the reason. The vehicle form lists the written
 * parameters themselves, with the resets per node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Error;

namespace Torronix.ApciPlus.Tea2Plus.Results
{
    /// <summary>
    /// One node's share of an update. The parameter sequence is copied into a new list when the
    /// node is built, so later changes to the caller's sequence do not show here. The parameter
    /// objects themselves are the same ones the caller passed in.
    /// </summary>
    public class UpdateNode : IUpdateNode
    {
        public UpdateNode(INodeId nodeId, IEnumerable<IParameter> parameters, int ecuResets)
        {
            NodeId = nodeId;
            // The copy is wrapped read-only, so callers cannot add or remove parameters. A null
            // sequence makes the List constructor throw ArgumentNullException.
            Parameters = new List<IParameter>(parameters).AsReadOnly();
            EcuResets = ecuResets;
        }

        public INodeId NodeId { get; }

        public ReadOnlyCollection<IParameter> Parameters { get; }

        public int EcuResets { get; }
    }

    public class ParameterUpdateResults : IParameterUpdateResults
    {
        private readonly List<UpdateNode> nodes;
        private readonly List<ParameterNodeException> errors;

        public ParameterUpdateResults(IEnumerable<UpdateNode> nodes, IEnumerable<ParameterNodeException> errors)
        {
            // Both sequences are copied, and a null for either throws ArgumentNullException. Nodes
            // keep the order they arrive in, which is the order used by the position indexer and
            // by enumeration.
            this.nodes = new List<UpdateNode>(nodes);
            this.errors = new List<ParameterNodeException>(errors);
        }

        public int Count => nodes.Count;

        public IUpdateNode this[int index] => nodes[index];

        /// <summary>
        /// The lookup scans the nodes in order and uses static Equals, so a null node id on either
        /// side does not throw. With duplicate ids the first node wins, and an unknown id gives
        /// null.
        /// </summary>
        public IUpdateNode this[INodeId nodeId] => nodes.FirstOrDefault(n => Equals(n.NodeId, nodeId));

        /// <summary>
        /// The wrapper is live over the private list, so a later ClearErrors empties a collection
        /// that was already handed out.
        /// </summary>
        public ReadOnlyCollection<ParameterNodeException> Errors => errors.AsReadOnly();

        /// <summary>
        /// Unlike Errors, this builds a new list on each call, so it is a snapshot that later
        /// clearing does not change.
        /// </summary>
        ReadOnlyCollection<Exception> ICanHaveErrors.Errors => errors.Cast<Exception>().ToList().AsReadOnly();

        public bool Contains(INodeId nodeId)
        {
            return nodes.Any(n => Equals(n.NodeId, nodeId));
        }

        public void ClearErrors()
        {
            errors.Clear();
        }

        /// <summary>
        /// Marks the written parameters of the vehicle as unchanged.
        /// </summary>
        public void Fill(IVehicle vehicle)
        {
            // SelectMany flattens the parameters of all nodes in node order, and ResetChanged is
            // called on each parameter object that the nodes hold.
            foreach (IParameter parameter in nodes.SelectMany(n => n.Parameters))
            {
                parameter.ResetChanged();
            }
        }

        public IEnumerator<IUpdateNode> GetEnumerator()
        {
            return nodes.Cast<IUpdateNode>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class VehicleParameterUpdateResults : IVehicleParameterUpdateResults
    {
        private readonly List<IParameter> parameters;
        private readonly List<ParameterException> errors;

        /// <summary>
        /// The parameter and error sequences are copied, but the node reset dictionary is kept as
        /// the same instance. Later changes by the caller therefore show through NodeEcuResets.
        /// </summary>
        public VehicleParameterUpdateResults(IEnumerable<IParameter> parameters, IEnumerable<ParameterException> errors, Dictionary<INodeId, int> nodeEcuResets)
        {
            this.parameters = new List<IParameter>(parameters);
            this.errors = new List<ParameterException>(errors);
            NodeEcuResets = nodeEcuResets;
        }

        public int Count => parameters.Count;

        public IParameter this[int index] => parameters[index];

        /// <summary>
        /// Equals is called on each parameter's Id, so every held parameter needs a non-null Id.
        /// The first match wins, and an unknown id gives null.
        /// </summary>
        public IParameter this[IParameterId parameterId] => parameters.FirstOrDefault(p => p.Id.Equals(parameterId));

        public ReadOnlyCollection<ParameterException> Errors => errors.AsReadOnly();

        ReadOnlyCollection<Exception> ICanHaveErrors.Errors => errors.Cast<Exception>().ToList().AsReadOnly();

        public Dictionary<INodeId, int> NodeEcuResets { get; }

        public bool Contains(IParameterId parameterId)
        {
            return parameters.Any(p => p.Id.Equals(parameterId));
        }

        public void ClearErrors()
        {
            errors.Clear();
        }

        /// <summary>
        /// Marks the written parameters of the vehicle as unchanged.
        /// </summary>
        public void Fill(IVehicle vehicle)
        {
            // The flags reset are those of the parameter objects held in the list.
            foreach (IParameter parameter in parameters)
            {
                parameter.ResetChanged();
            }
        }

        public IEnumerator<IParameter> GetEnumerator()
        {
            return parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
