using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    /// <summary>
    /// This state is responsible for writing all unpackage parameters.
    /// </summary>
    internal class WriteUnpackageParametersState : StateBase
    {
        /// <summary>
        /// The state on cancel on TEA2 products.
        /// </summary>
        private readonly ProgrammingFlowState stateOnCancelOnTea2;

        /// <summary>
        /// Initializes a new instance of the <see cref="WriteUnpackageParametersState" /> class.
        /// </summary>
        /// <param name="stateOnCancel">The state on cancel value.</param>
        /// <param name="stateOnCancelOnTea2">The state on cancel in the case of Tea2.</param>
        public WriteUnpackageParametersState(
            ProgrammingFlowState stateOnCancel,
            ProgrammingFlowState stateOnCancelOnTea2)
            : base("WriteUnpackageParametersState")
        {
            // The default next state is KeyCyclingRequired. A response may switch it to the
            // early-flash variant.
            NextState = ProgrammingFlowState.KeyCyclingRequired;
            // The second cancel target is only used after key cycling is found to be needed.
            StateOnCancel = stateOnCancel;
            this.stateOnCancelOnTea2 = stateOnCancelOnTea2;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WriteUnpackageParametersState"/> class.
        /// </summary>
        public WriteUnpackageParametersState() : this(ProgrammingFlowState.Cancel, ProgrammingFlowState.EarlyFlash)
        {
        }

        /// <summary>
        /// Determines whether this instance is restorable.
        /// </summary>
        public override bool IsRestorable()
        {
            return true;
        }

        /// <summary>
        /// Creates the request.
        /// </summary>
        /// <returns>The request.</returns>
        protected override IRequest CreateRequest()
        {
            // This is the same list object held in StateData, so AddRange changes the shared state
            // data. Order parameters are added only when their ParameterCode is not already in the
            // list.
            var listOfParameters = this.stateContext.StateData.UnpackagedParameters;
            listOfParameters.AddRange(
                this.stateContext.StateData.OrderSoftwareData.Parameters.Where(
                    p =>
                    listOfParameters.Any(x => x.ParameterCode.Equals(p.ParameterCode)) == false));

            // The request carries only the order parameters, not the merged list built above.
            return new ParameterWriterRequest(
                this.stateContext.StateData.OrderSoftwareData.Parameters.ToList(),
                this.stateContext.StateData.PartnerId,
                this.stateContext.Identifier,
                new ProgressStatus(this.GetProgrammingState()),
                this.stateContext.Log);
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
                // This works like the transferable step: any parameter in a writer result means a
                // key cycle is needed.
                this.stateContext.StateData.KeyCyclingRequired = writerResult.Parameters.Any();
            }

            // The flag is checked on every matching response, so a flag set by an earlier step
            // also changes the route. Once switched, NextState and StateOnCancel stay switched for
            // the life of this instance.
            if (this.stateContext.StateData.KeyCyclingRequired)
            {
                this.NextState = ProgrammingFlowState.KeyCyclingRequiredEarlyFlash;
                this.StateOnCancel = this.stateOnCancelOnTea2;
            }
        }

        /// <summary>
        /// Class specific input validation implementation.
        /// </summary>
        /// <returns>False if state (response) validation fails.</returns>
        protected override bool IsStateInputValid()
        {
            // With no order parameters, the step is skipped as completed.
            return this.stateContext.StateData.OrderSoftwareData.Parameters.Any();
        }

        /// <summary>
        /// Called when [validation failed action].
        /// </summary>
        /// <param name="observer">The observer.</param>
        protected override void ValidationFailedAction(
            IObserver<IResponse> observer)
        {
            this.ReportFullProgress(observer);
            this.stateContext.Log.Info(string.Format(
                "State {0} is completed without execution due the empty input", this.Name));
            // On skip, a key-cycle flag set earlier still selects the early-flash route, but the
            // cancel target is left as it was.
            if (this.stateContext.StateData.KeyCyclingRequired)
            {
                this.NextState = ProgrammingFlowState.KeyCyclingRequiredEarlyFlash;
            }

            Unsubscribe();
            this.stateContext.SetState(this.NextState);
            this.stateContext.OnCompletedAction();
            // Here the trace is written after the context is notified, unlike the base class
            // order.
            this.stateContext.Log.Trace($"[{LoggingRules.Out}] {this.Name} OK");

            observer.OnCompleted();
        }

        /// <summary>
        /// Creates the specific exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns>A <see cref="WriteUnpackagedParametersException"/>.</returns>
        protected override Exception ToOuterException(Exception ex)
        {
            return new WriteUnpackagedParametersException(
                "An error occurred when writing unpackaged parameters.",
                ex);
        }

        /// <summary>
        /// Gets the programming state.
        /// </summary>
        /// <returns>The programming state.</returns>
        public override ProgrammingState GetProgrammingState()
        {
            return ProgrammingState.WriteUnpackageParameters;
        }
    }
}
