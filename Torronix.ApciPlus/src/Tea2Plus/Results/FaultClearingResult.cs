/*
 * Result of clearing fault codes on one node. The node id and any error go to NodeStatus, and the
 * negative responses are attached separately. NegativeResponses stays null until code in the same
 * assembly assigns it after construction.
 */
namespace Torronix.ApciPlus.Tea2Plus.Results
{
    using System;
    using Architecture.Results;
    using Commands.Fault;
    using Entities;
    using Error;

    /// <summary>
    /// Represents the result of a clear DTC command for a node. If the command was successful on the node, then there are no NRCs in the result. If the result is not successful the a negative response cause    
    /// </summary>
    public class FaultClearingResult : NodeStatus, IFaultClearingResult
    {
        private Iso14229NegativeResponseExceptions negativeResponses;

        /// <summary>
        /// Both arguments pass unchanged to NodeStatus; nothing else is set at construction.
        /// </summary>
        internal FaultClearingResult(Tea2PlusNodeId nodeId, Exception error) : base(nodeId, error)
        {
        }

        /// <summary>
        /// A collection of negative responses and their decription.
        /// </summary>
        public Iso14229NegativeResponseExceptions NegativeResponses
        {
            get
            {
                return this.negativeResponses;
            }

            internal set
            {
                this.negativeResponses = value;
            }
        }
    }
}
