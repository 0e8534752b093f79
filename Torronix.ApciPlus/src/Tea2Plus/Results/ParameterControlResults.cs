/*
 * Results of controlling inputs/outputs: per controlled parameter the value the node reported
 * back. Fill copies each current value into the node's parameter of the same id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Results
{
    /// <summary>
    /// One answer of an input/output control: the id of the controlled parameter and the value the
    /// node reported back, which may be null.
    /// </summary>
    public class ParameterControlResult : IParameterControlResult
    {
        public ParameterControlResult(IParameterId inputOutputId, IValueRecord currentValue)
        {
            // The id is required because the lookups of ParameterControlResults and both Fill
            // methods call Equals on or against it.
            if (inputOutputId == null)
            {
                throw new ArgumentNullException(nameof(inputOutputId));
            }

            InputOutputId = inputOutputId;
            CurrentValue = currentValue;
        }

        public IParameterId InputOutputId { get; }

        public IValueRecord CurrentValue { get; }

        public override string ToString()
        {
            return string.Format("{0}={1}", InputOutputId, CurrentValue);
        }
    }

    public class ParameterControlResults : IParameterControlResults
    {
        /// <summary>
        /// Starts empty so that the parameterless constructor and Add can build the results step by
        /// step.
        /// </summary>
        private readonly List<IParameterControlResult> results = new List<IParameterControlResult>();

        public ParameterControlResults()
        {
        }

        public ParameterControlResults(IEnumerable<IParameterControlResult> results)
        {
            this.results.AddRange(results);
        }

        public int Count => results.Count;

        public IParameterControlResult this[int index] => results[index];

        /// <summary>
        /// Uses the stored id's Equals, so its type sets the rules: when it is a
        /// Tea2PlusParameterId, codes that differ only in case match. Gives the first match, or
        /// null.
        /// </summary>
        public IParameterControlResult this[IParameterId inputOutputId] =>
            results.FirstOrDefault(r => r.InputOutputId.Equals(inputOutputId));

        public bool Contains(IParameterId inputOutputId)
        {
            return results.Any(r => r.InputOutputId.Equals(inputOutputId));
        }

        /// <summary>
        /// No check for a second result with the same id; lookups then return the earlier one,
        /// while Fill copies both in order, so the later value ends up in the target.
        /// </summary>
        public void Add(IParameterControlResult result)
        {
            results.Add(result);
        }

        /// <summary>
        /// Copies every current value into the node's parameter of the same id (when both records
        /// are Tea2Plus records); parameters the node does not have are skipped.
        /// </summary>
        public void Fill(INode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            foreach (IParameterControlResult result in results)
            {
                // Compares with the node parameter's id as receiver; when the node has no such
                // parameter, target is null and CopyValue does nothing.
                IParameter target = node.Parameters.FirstOrDefault(p => p.Id.Equals(result.InputOutputId));
                CopyValue(result.CurrentValue, target);
            }
        }

        /// <summary>
        /// Copies every current value into the vehicle's parameter of the same id.
        /// </summary>
        public void Fill(IVehicle vehicle)
        {
            if (vehicle == null)
            {
                throw new ArgumentNullException(nameof(vehicle));
            }

            foreach (IParameterControlResult result in results)
            {
                // Same lookup as for a node, but over the vehicle's parameters, so a result
                // reaches the vehicle's parameter whichever node it came from.
                IParameter target = vehicle.Parameters.FirstOrDefault(p => p.Id.Equals(result.InputOutputId));
                CopyValue(result.CurrentValue, target);
            }
        }

        private static void CopyValue(IValueRecord source, IParameter target)
        {
            var sourceRecord = source as Tea2PlusValueRecord;
            var targetRecord = target?.Value as Tea2PlusValueRecord;
            // Nothing is copied unless both sides are Tea2PlusValueRecord; when source and target
            // are the same record, it already holds the data and copying is skipped.
            if (sourceRecord == null || targetRecord == null || ReferenceEquals(sourceRecord, targetRecord))
            {
                return;
            }

            DataLayout layout;
            // The bytes and their layout are taken together and handed over together, so the
            // target reads the bytes with the layout the source used.
            byte[] data = sourceRecord.GetData(out layout);
            targetRecord.SetData(data, layout);
        }

        public IEnumerator<IParameterControlResult> GetEnumerator()
        {
            return results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
