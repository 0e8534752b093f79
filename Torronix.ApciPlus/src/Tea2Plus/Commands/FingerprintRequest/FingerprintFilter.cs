/*
 * Lists the data identifiers a fingerprint request should cover, held in the list the caller
 * supplies.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.FingerprintRequest;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

namespace Torronix.ApciPlus.Tea2Plus.Commands.FingerprintRequest
{
    [Serializable]
    public class FingerprintFilter : IFingerprintFilter
    {
        /// <summary>
        /// Constructor which initializes the filter
        /// </summary>
        public FingerprintFilter()
        {
            DataIdentifiers = new List<DataIdentifier>();
        }

        /// <summary>
        /// Constructor which initializes the filter with an array containing DataIdentifiers
        /// </summary>
        /// <param name="dataIdentifiers">the DataIdentifiers to fingerprint</param>
        public FingerprintFilter(IList<DataIdentifier> dataIdentifiers)
        {
            // Stored by reference, so the caller's later edits to dataIdentifiers show up here.
            DataIdentifiers = dataIdentifiers;
        }

        /// <summary>
        /// Gets/Sets the DataIdentifiers of the filter
        /// </summary>
        public IList<DataIdentifier> DataIdentifiers { get; set; }

        object IFilter.Clone()
        {
            return Clone();
        }

        public FingerprintFilter Clone()
        {
            // Passes a copy of the list to the new filter, so the clone and this filter each hold
            // their own list and a change made through one is not seen by the other.
            return new FingerprintFilter(DataIdentifiers == null ? null : new List<DataIdentifier>(DataIdentifiers));
        }
    }
}
