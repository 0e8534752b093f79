/*
 * Wraps a single activation error code so it can be returned as an activation result. The list is
 * filled once in the constructor and never changed, so Count is always 1 and enumeration yields
 * exactly that code.
 */
namespace Torronix.ApciPlus.Tea2Plus.Results
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Architecture.Entities;
    using Architecture.Results;
    
    /// <summary>
    /// Manages an identified node's result record.
    /// </summary>
    public class ActivationResults : IActivationResults
    {
        private List<ActivationErrorCode> activationErrorCodes;

        internal ActivationResults(ActivationErrorCode activationErrorCode)
        {
            this.activationErrorCodes = new List<ActivationErrorCode> { activationErrorCode };
        }

        /// <summary>
        /// Provide an enumerator. This will provide all relevant results.
        /// </summary>
        /// <returns>An enumerator of relevant results.</returns>
        public IEnumerator GetEnumerator()
        {
            return this.activationErrorCodes.GetEnumerator();
        }

        /// <summary>
        /// Gets the number of results in this set.
        /// </summary>
        public Int32 Count
        {
            get { return this.activationErrorCodes.Count; }
        }

        public void Fill(IVehicle vehicle)
        {
            // Filling from a vehicle is not supported; every call throws NotSupportedException.
            throw new NotSupportedException();
        }

        public ActivationErrorCode Code
        {
            // With exactly one element held, SingleOrDefault returns the code passed to the
            // constructor.
            get { return this.activationErrorCodes.SingleOrDefault(); }
        }
    }
}
