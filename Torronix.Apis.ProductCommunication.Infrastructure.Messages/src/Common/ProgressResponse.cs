using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Response class that can indicate thats a response is in progress.
    /// </summary>
    public class ProgressResponse : ResponseBase
    {
        /// <summary>
        /// Gets the current progrss. Percentage from 0 to 100
        /// </summary>
        public int Progress { get; }

        /// <summary>
        /// Gets the programming state.
        /// </summary>
        public ProgrammingState State { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressResponse"/> class.
        /// </summary>
        /// <param name="state">Programming state</param>
        /// <param name="progress">Progress percentage</param>
        public ProgressResponse(ProgrammingState state, int progress)
        {
            // The value is not range checked, although 0 to 100 is expected.
            Progress = progress;
            State = state;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressResponse"/> class.
        /// </summary>
        /// <param name="progress">Progress percentage.</param>
        public ProgressResponse(int progress)
        {
            // State keeps its default value when this constructor is used.
            Progress = progress;
        }
    }
}
