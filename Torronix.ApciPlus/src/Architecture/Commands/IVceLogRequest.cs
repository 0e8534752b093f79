using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Reads the log through Connection, with optional details set in Properties. Execute raises
    /// only interface and low-battery exceptions. ExecuteAsync passes userState to the
    /// AsyncOpCompleted handler.
    /// </summary>
    public interface IVceLogRequest : ICommand
    {

        /// <summary> 
        /// Executes the request synchronously.
        /// </summary>
        /// <exception cref="VehicleInterfaceException"></exception>
    /// <exception cref="LowBatteryVoltageException"/>
        /// <returns></returns>
        IVceLogResults Execute();

        /// <summary>
        /// Starts and executes the log request asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState);

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event VceLogRequestAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event VceLogRequestProgressChangedEvent ProgressChanged;

        /// <summary>
        /// The connection to use while executing the request
        /// </summary>
        IConnection Connection { get; set; }

        /// <summary>
        /// An optional control structure containing more details.
        /// </summary>
        VceLogRequestProperties Properties { get; set; }
    }
}
