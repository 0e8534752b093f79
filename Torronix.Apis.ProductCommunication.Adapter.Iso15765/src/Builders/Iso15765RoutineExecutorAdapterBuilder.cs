/*
 * Gathers a node, a routine code, an input value and a cancellation source for executing a routine
 * on a node. Build asks the factory for a test request built from the code and node and for a run
 * object built from the node alone. It passes both, together with the stored values, into a
 * routine executor adapter. Only the node is validated when it is supplied; the other values are
 * stored unchecked. Any exception raised while building is logged and rethrown unchanged.
 */
using System;
using System.Threading;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Builders
{
    /// <summary>
    /// Builds adapters on demand
    /// </summary>
    internal sealed class Iso15765RoutineExecutorAdapterBuilder : AdapterBuilderBase, IRoutineExecutorAdapterBuilder
    {
        /// <summary>
        /// Instance of Node
        /// </summary>
        private Node node;

        /// <summary>
        /// The execution input
        /// </summary>
        private IValue routineInput;

        /// <summary>
        /// The routine code
        /// </summary>
        private string routineCode;

        /// <summary>
        /// Property to stop Observable 
        /// </summary>
        private CancellationTokenSource stopObservable;

        /// <summary>
        /// Initializes a new instance of the <see cref="Iso15765RoutineExecutorAdapterBuilder"/> class
        /// </summary>
        /// <param name="apciFactoryRequest">The request</param>
        public Iso15765RoutineExecutorAdapterBuilder(IApciFactoryRequests apciFactoryRequest)
            : base(apciFactoryRequest)
        {
        }

        /// <inheritdoc/>
        public IRoutineExecutorAdapterBuilder WithNode(Node node)
        {
            // The node is stored before its type is checked, so a rejected node remains in the
            // field when the exception is thrown.
            this.node = node ?? throw new ArgumentNullException(nameof(node));

            // Only when BUAS is implemented, we can use the Node
            if (!(node.NodeId is NodeNameId))
            {
                // Only NodeNameId node ids are accepted.
                throw new WrongTypeOfNodeException($"Node {node.NodeId} has a wrong type");
            }

            return this;
        }

        /// <inheritdoc/>
        public IRoutineExecutorAdapterBuilder WithRoutineInput(IValue routineInput)
        {
            // May be null; the value is passed to the adapter as given.
            this.routineInput = routineInput;
            return this;
        }

        /// <inheritdoc/>
        public IRoutineExecutorAdapterBuilder WithRoutineCode(string routineCode)
        {
            // Stored unchecked. The same code is used both for the factory request and as a
            // separate adapter argument.
            this.routineCode = routineCode;
            return this;
        }

        /// <inheritdoc/>
        public override IAdapter Build()
        {
            try
            {
                Log.Trace("Entering");
                // If WithNode or WithRoutineCode was never called, their null fields are passed to
                // the factory as they are.
                IOnVehicleTestRequest reqModel = ApciFactoryRequests.GetRoutineRequest(routineCode, node);
                IOnVehicleTestRun reqModelRun = ApciFactoryRequests.GetRoutineRun(node);

                // The cancellation source itself is handed over, not its token, so the adapter
                // receives the source as supplied, null included.
                var adapter = new Iso15765RoutineExecutorAdapter(Log, reqModel, reqModelRun, routineInput,
                    this.routineCode, Identifier, CorrelationID, stopObservable,
                    ApciFactoryRequests.SetApciParametersService);
                Log.Trace("Leaving");
                return adapter;
            }
            catch (Exception e)
            {
                Log.Error($"Unable to build routine executor adapter {e}");
                // A bare throw keeps the original stack trace after the error has been logged.
                throw;
            }
        }

        /// <inheritdoc />
        public IRoutineExecutorAdapterBuilder WithStopObservable(CancellationTokenSource stopObservable)
        {
            this.stopObservable = stopObservable;
            return this;
        }
    }
}
