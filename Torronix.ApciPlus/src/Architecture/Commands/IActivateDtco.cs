using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Handler for ActivateDtcoAsyncCompleted events
    /// </summary>
    public delegate void ActivateDtcoAsyncCompletedEvent(object sender, AcivateDtco.IActivateDtcoAsyncCompletedArgs args);

    /// <summary>
    /// Handler for ActivateDtcoProgressChanged events
    /// </summary>
    public delegate void ActivateDtcoProgressChangedEvent(object sender, AcivateDtco.IActivateDtcoProgressChangedArgs args);

    /// <summary>
    /// Activation command for a single node. Set PinCode, Connection and the node before calling
    /// Execute or ExecuteAsync; ExecuteAsync reports through ProgressChanged and then
    /// AsyncOpCompleted.
    /// </summary>
    public interface IActivateDtco : ICommand
    {
        /// <summary>
        /// The pin code used for the activation
        /// </summary>
        byte[] PinCode { get; set; }

        /// <summary>
        /// The connection to use while executing the request
        /// </summary>
        IConnection Connection { get; set; }

        /// <summary>
        /// The node to send and receive a request to/from
        /// </summary>
        void SetNode(INode node);

        /// <summary>
        /// Executes the request synchronously
        /// </summary>
        /// <returns></returns>
        IActivationResults Execute();

        /// <summary>
        /// Starts and executes the activation asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState);

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event ActivateDtcoAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event ActivateDtcoProgressChangedEvent ProgressChanged;
    }
}
