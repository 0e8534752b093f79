/*
 * Sends tester present to the broadcast address of the application layer's connection using
 * functional addressing. Every reply adds a node built from its source address to the list and
 * raises NewNodeEvent. A positive reply returns true from its handler and a negative one returns
 * false.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class FindNodesTask : TesterPresentTask
    {
        public event Action<Tea2PlusNodeId> NewNodeEvent;
        private readonly List<Tea2PlusNodeId> nodes = new List<Tea2PlusNodeId>();

        /// <summary>
        /// The target address is looked up from the connection belonging to appLayer before the
        /// base constructor runs.
        /// </summary>
        public FindNodesTask(IDiagnosticServices appLayer, ushort sa, int priority) : base(appLayer, sa, ConnectionToAddress<BroadcastAddress>.Instance.Get(CommunicationBroker.Instance.GetConnection(appLayer)), TAType.Functional, false, priority)
        {

        }

        protected override bool HandleConfirm(BaseConfirmParams parameters)
        {
            NewNode(parameters);
            return true;
        }

        protected override bool HandleNegativeConfirm(NegativeConfirmParams parameters, Iso14229NegativeResponseException exception)
        {
            NewNode(parameters);
            return false;
        }

        private void NewNode(PrimitiveParams parameters)
        {
            var nodeId = new Tea2PlusNodeId(parameters.AddressInfo.SA);
            // No duplicate check is made, so a node that answers twice is listed twice.
            nodes.Add(nodeId);
            if (NewNodeEvent != null)
            {
                NewNodeEvent(nodeId);
            }
        }

        /// <summary>
        /// Returns the live list itself, which keeps growing while replies arrive.
        /// </summary>
        public IEnumerable<Tea2PlusNodeId> GetResult()
        {
            return nodes;
        }
    }
}
