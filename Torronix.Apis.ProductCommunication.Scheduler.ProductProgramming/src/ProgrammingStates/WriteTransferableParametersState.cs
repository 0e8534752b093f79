using System;
using System.Linq;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    /// <summary>
    /// This state is responsible for writing the transferable parameters.
    /// </summary>
    internal class WriteTransferableParametersState : StateBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WriteTransferableParametersState"/> class.
        /// </summary>
        public WriteTransferableParametersState(
            ProgrammingFlowState stateOnCancel) : this()
        {
            // this() has already set NextState, so only the cancel target changes here.
            StateOnCancel = stateOnCancel;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WriteTransferableParametersState"/> class.
        /// </summary>
        public WriteTransferableParametersState() : base("WriteTransferableParametersState")
        {
            // After transferable parameters are written, the flow goes on to StartV5.
            NextState = ProgrammingFlowState.StartV5;
        }

        /// <summary>
        /// Determines whether this instance is restorable.
        /// </summary>
        public override bool IsRestorable()
        {
            // Unlike the download step, this step can be resumed.
            return true;
        }

        /// <summary>
        /// Creates the request.
        /// </summary>
        /// <returns>The request.</returns>
        protected override IRequest CreateRequest()
        {
            // Only entries for successfully programmed nodes with a non-null, non-empty value list
            // are sent. Example: entries for nodes A, B and C, where only A and B were programmed
            // and B's list is empty, produce a request for A alone.
            return new NodeParameterWriterRequest(
                stateContext.StateData.TransferableParameters.Where(
                        param => stateContext.StateData.SuccessfullyProgrammedNodes.Contains(param.Key.NodeId)
                        && param.Value != null
                        && param.Value.Any())
                    .ToDictionary(
                        x => x.Key,
                        x => x.Value),
                stateContext.StateData.PartnerId,
                stateContext.Identifier,
                new ProgressStatus(GetProgrammingState()),
                stateContext.Log);
        }

        /// <summary>
        /// Provides an implementation that will update in all InitializeEcuState, depending if its an SAE PWA or not.
        /// This is due to the fact that the EMS-ECU might get key cyceled and that the partner defines when
        /// to write the key cycle dependent parameters (see BR367).
        /// </summary>
        protected override void OnNextSpecificAction(IResponse response)
        {
            var writerResult = response as J1587ParameterWriterResult;
            if (writerResult != null)
            {
                // The flag is overwritten by every writer result. A result with no parameters
                // clears a flag set earlier.
                stateContext.StateData.KeyCyclingRequired = writerResult.Parameters.Any();
            }
        }

        /// <summary>
        /// To the outer exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns>The outer exception as an <see cref="Exception"/>.</returns>
        protected override Exception ToOuterException(Exception ex)
        {
            return new WriteTransferableParametersException(
                "An error occurred when writing transferable parameters.",
                ex);
        }

        /// <summary>
        /// Gets the programming state.
        /// </summary>
        /// <returns>The programming state.</returns>
        public override ProgrammingState GetProgrammingState()
        {
            return ProgrammingState.WriteTransferableParameters;
        }

        /// <summary>
        /// Class specific input validation implementation.
        /// </summary>
        /// <returns>False if state (response) validation fails.</returns>
        protected override bool IsStateInputValid()
        {
            // With no programmed nodes, the step is skipped as completed and goes straight to
            // NextState.
            return this.stateContext.StateData.SuccessfullyProgrammedNodes.Any();
        }
    }
}
