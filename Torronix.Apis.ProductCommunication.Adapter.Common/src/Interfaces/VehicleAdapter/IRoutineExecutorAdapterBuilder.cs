/*
 * Builder of the adapter that runs a routine on one node.
 */
using System.Threading;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    internal interface IRoutineExecutorAdapterBuilder : IAdapterBuilderBase
    {
        /// <summary>
        /// Sets the node that runs the routine.
        /// </summary>
        IRoutineExecutorAdapterBuilder WithNode(Node node);

        /// <summary>
        /// Sets the input of the routine.
        /// </summary>
        IRoutineExecutorAdapterBuilder WithRoutineInput(IValue routineInput);

        /// <summary>
        /// Sets the routine to run.
        /// </summary>
        IRoutineExecutorAdapterBuilder WithRoutineCode(string routineCode);

        /// <summary>
        /// Sets the source that stops the routine.
        /// </summary>
        IRoutineExecutorAdapterBuilder WithStopObservable(CancellationTokenSource stopObservable);
    }
}
