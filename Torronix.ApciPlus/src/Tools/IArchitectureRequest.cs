using System.Collections.Generic;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Architecture.Commands;

namespace Torronix.ApciPlus.Tools
{
    /// <summary>
    /// Represents an architecture request.
    /// </summary>
    public interface IArchitectureRequest : ICommand
    {
        /// <summary>
        /// Executes the request synchronously.
        /// </summary>
        /// <returns>The results of the request.</returns>
        IArchitectureResults Execute();
        
        /// <summary>
        /// Executes the request asynchronously.
        /// </summary>
        /// <param name="state">State.</param>
        void ExecuteAsync(object state = null);
        
        /// <summary>
        /// Occurs when execution of the request has completed.
        /// </summary>
        event ArchitectureRequestAsyncCompletedEvent AsyncOpCompleted;
        
        /// <summary>
        /// Occurs when there is progress of the request execution.
        /// </summary>
        event ArchitectureRequestProgressChangedEvent ProgressChanged;
    }
}

namespace Torronix.ApciPlus.Tools
{
    /// <summary>
    /// Represents method that handles the an event when the requst execution has completed.
    /// </summary>
    /// <param name="sender">The sending object, an architecture request.</param>
    /// <param name="args">The completion information.</param>
    public delegate void ArchitectureRequestAsyncCompletedEvent(object sender, IArchitectureRequestAsyncCompletedArgs args);
    
    /// <summary>
    /// Represents method that handles an event when there is progress in the the request execution
    /// </summary>
    /// <param name="sender">The sending object, an architecture request.</param>
    /// <param name="args">The progress information.</param>
    public delegate void ArchitectureRequestProgressChangedEvent(object sender, IArchitectureRequestProgressChangeArgs args);

    /// <summary>
    /// Represents the completion information for an architecture request.
    /// </summary>
    public interface IArchitectureRequestAsyncCompletedArgs
    {
        /// <summary>
        /// Gets a value indicating if execution was cancelled.
        /// </summary>
        bool Cancelled { get; }
        
        /// <summary>
        /// Gets the exception that occured during execution, if any.
        /// </summary>
        System.Exception Error { get; }
        
        /// <summary>
        /// Gets the user stat object as supplied when execution was started.
        /// </summary>
        object UserState { get; }

        /// <summary>
        /// Gets the results of the architecture request.
        /// </summary>
        IArchitectureResults ArchitectureResults { get; set; }
    }
    
    /// <summary>
    /// Represents the progress information for an architecture request.
    /// </summary>
    public interface IArchitectureRequestProgressChangeArgs
    {
        /// <summary>
        /// Gets a list of the identified protocols on the communication interfaces.
        /// </summary>
        IList<IProtocol> Architectures { get; }
        
        /// <summary>
        /// Gets the overall progressed percentage.
        /// </summary>
        int ProgressPercentage { get; }
        
        /// <summary>
        /// Gets the user stat object as supplied when execution was started.
        /// </summary>
        object UserState { get; }
    }
}
