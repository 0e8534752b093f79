namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Derived class of <see cref="ProgressResponse"/> that also includes the routine status from each product.
    /// </summary>
    public class RoutineProgressResponse : ProgressResponse
    {
        /// <summary>
        /// The state is always Undefined for routine progress.
        /// </summary>
        public RoutineProgressResponse(int progress, byte routineStatus) : base(ProgrammingState.Undefined, progress)
        {
            RoutineStatus = routineStatus;
        }

        /// <summary>
        /// Gets the actual routine status from the product.
        /// </summary>
        /// <value>
        /// The actual routine status from the product.
        /// </value>
        public byte RoutineStatus { get; private set; }
    }
}
