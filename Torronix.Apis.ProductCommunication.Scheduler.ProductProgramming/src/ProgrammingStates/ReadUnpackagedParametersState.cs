/*
 * Gathers the current values of the parameters named in the order's software data. CreateRequest
 * builds one parameter reader request from the state data. OnNextSpecificAction appends each batch
 * of results it receives to StateData.UnpackagedParameters. IsStateInputValid requires at least
 * one parameter code, and ToOuterException gives errors the type of this state.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    using System.Linq;
    using System.Reactive.Linq;
    using Activity.Requests;
    using Infrastructure.Messages.Common;
    using Infrastructure.Messages.Common.Properties;
    using Infrastructure.Messages.Interfaces;

    /// <summary>
    /// State for reading unpackaged parameters
    /// </summary>
    internal class ReadUnpackagedParametersState : StateBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadUnpackagedParametersState"/> class.
        /// </summary>
        public ReadUnpackagedParametersState()
            : base("ReadUnpackagedParametersState")
        {
            // Flow states set for the base class: ReportProgress follows this state and
            // AbortFailed is used on cancel.
            NextState = ProgrammingFlowState.ReportProgress;
            StateOnCancel = ProgrammingFlowState.AbortFailed;
        }

        /// <inheritdoc />
        protected override IRequest CreateRequest()
        {
            // The request names one parameter code per entry in OrderSoftwareData.Parameters, in
            // list order, and carries a ProgressStatus built from ReadingUnpackagedParameterState.
            return new ParameterReaderRequest(
                new ParameterReaderPropertyMetadata(ParameterProperties.PartNumber),
                stateContext.StateData.PartnerId,
                stateContext.StateData.OrderSoftwareData.Parameters.Select(x => x.ParameterCode).ToList(),
                stateContext.Identifier,
                new ProgressStatus(GetProgrammingState()),
                stateContext.Log);
        }
        
        /// <inheritdoc />
        protected override void OnNextSpecificAction(IResponse response)
        {
            // Responses of other types, and reader responses with null ParameterResults, are
            // ignored and leave UnpackagedParameters unchanged.
            if (!(response is ParameterReaderResponseBase message) || message.ParameterResults == null)
            {
                return;
            }

            var unpackagedParameters = message.ParameterResults;

            // Results are appended rather than replaced, so several progress responses add up, and
            // duplicate codes are kept.
            stateContext.StateData.UnpackagedParameters.AddRange(unpackagedParameters.ToList());

            // The seed is a single space and the codes are joined with no separator, so codes A1
            // and B2 are logged as [ A1B2].
            stateContext.Log.Trace($"Received progress from read unpackaged parameter request: [{unpackagedParameters.Aggregate(" ", (current, parameterResult) => current + parameterResult.ParameterCode)}]");
        }

        /// <inheritdoc />
        protected override System.Exception ToOuterException(System.Exception ex)
        {
            // The original exception is kept as the inner exception.
            return new Exceptions.ReadUnpackagedParametersException("An error occurred when reading unpackaged parameters.", ex);
        }

        /// <inheritdoc />
        public override ProgrammingState GetProgrammingState()
        {
            return ProgrammingState.ReadingUnpackagedParameterState;
        }

        /// <inheritdoc />
        protected override bool IsStateInputValid()
        {
            // An empty parameter list makes the input invalid, so no request is needed when the
            // order has no parameters.
            return stateContext.StateData.OrderSoftwareData.Parameters.Any();
        }
    }
}
