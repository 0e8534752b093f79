/*
 * Reports how far clearing the fault memory of one node has progressed. Both constructors are
 * internal, so only this library creates instances. The two-argument form passes a null error
 * through NodeProgress, while the three-argument form records the given exception. The node id,
 * percentage and error are inherited from NodeProgress and NodeStatus.
 */
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.Fault
{
    /// <summary>
    /// This class contains the information on the progress of the FaultMemory clearing from 
    /// a node
    /// </summary>
    /// <remarks>
    /// An instance of FaultClearingProgress is given as input in the callback for the method
    /// <see cref="ApciPlusApi.ClearFaultMemoryIndividually(Architecture.Commands.NodeRequest.INodeRequestFilter, Architecture.Commands.NodeRequest.INodeRequestProperties, Architecture.RequestControl, int, CallbackDelegate{Architecture.IProgress{Architecture.Commands.Fault.IFaultClearingProgress}})"/>
    /// aswell as the methods sent directly to a node
    /// <see cref="ApciPlusApi.ClearFaultMemory(Architecture.Entities.INodeId,int,Architecture.RequestControl)"/>
    /// </remarks>
    public class FaultClearingProgress : NodeProgress, IFaultClearingProgress
    {
        internal FaultClearingProgress(Tea2PlusNodeId nodeId, int progressPercentage)
            : base(nodeId, progressPercentage)
        {
        }

        internal FaultClearingProgress(Tea2PlusNodeId nodeId, int progressPercentage, System.Exception error)
            : base(nodeId, progressPercentage, error)
        {
        }
    }
}
