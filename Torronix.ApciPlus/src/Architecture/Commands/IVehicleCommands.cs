/*
 * Declares the vehicle-level command contracts: parameter request, fault request, mode request,
 * parameter update, fault clearing, power state request and power state control. Each of the seven
 * declares a settable Connection, a synchronous Execute returning a typed result and an
 * ExecuteAsync taking an untyped user state. All except the mode request also declare
 * AsyncOpCompleted and ProgressChanged events, whose delegates pass the sender and the matching
 * args interface. The file also defines the power state values read from the TEA2+ Engine
 * Subsystem Power State parameter.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Commands.ParameterUpdate;
using Torronix.ApciPlus.Architecture.Commands.VehiclePowerStateControl;
using Torronix.ApciPlus.Architecture.Commands.VehiclePowerStateRequest;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Architecture.Commands
{
    #region VehicleParameterRequest

    /// <summary>
    /// The vehicle is supplied through SetVehicle rather than a property, and the filter is a
    /// filter expression over parameter filters.
    /// </summary>
    public interface IVehicleParameterRequest : ICommand
    {
        void SetVehicle(IVehicle vehicle);

        /// <summary>
        /// Get-only, so callers add data sources to the existing list instead of assigning a new
        /// one.
        /// </summary>
        IList<IDataSource> DataSources { get; }

        IConnection Connection { get; set; }

        IFilterExpression<IParameterFilter> Filter { get; set; }

        /// <summary>
        /// Execute returns the results directly; ExecuteAsync returns void, so this interface hands
        /// back asynchronous results only through AsyncOpCompleted.
        /// </summary>
        IParameterResults Execute();

        /// <summary>
        /// userState defaults to null here, unlike IVehicleFaultRequest.ExecuteAsync, where it must
        /// be passed.
        /// </summary>
        void ExecuteAsync(object userState = null);

        IParameterProperties Properties { get; set; }

        /// <summary>
        /// Sets a boolean that defines behaviour if an error occurs.
        /// True means that the request is aborted (old behaviour)
        /// False means that the request will proceed to the next node if an error occurs in a node.
        /// </summary>
        bool AbortOnError { get; set; }

        event ParameterRequestAsyncCompletedEvent AsyncOpCompleted;

        event ParameterRequestProgressChangedEvent ProgressChanged;

        IParameterContext ParameterContext { get; set; }
    }

    /// <summary>
    /// Handler signature for AsyncOpCompleted; its args expose ParameterResults, Cancelled, Error
    /// and UserState.
    /// </summary>
    public delegate void ParameterRequestAsyncCompletedEvent(object sender, IParameterRequestAsyncCompletedArgs args);

    /// <summary>
    /// Handler signature for ProgressChanged; its args carry a list of parameters besides the
    /// percentage.
    /// </summary>
    public delegate void ParameterRequestProgressChangedEvent(object sender, IParameterRequestProgressChangedArgs args);

    #endregion

    #region VehicleFaultRequest

    /// <summary>
    /// Same shape as the parameter request, but the filter is a plain IFaultFilter and there is no
    /// AbortOnError switch or ParameterContext.
    /// </summary>
    public interface IVehicleFaultRequest : ICommand
    {
        void SetVehicle(IVehicle vehicle);

        IFaultResults Execute();

        /// <summary>
        /// userState has no default here, so callers must pass a value, null included.
        /// </summary>
        void ExecuteAsync(object userState);

        IList<IDataSource> DataSources { get; }

        IConnection Connection { get; set; }

        IFaultFilter Filter { get; set; }

        IFaultProperties Properties { get; set; }

        event FaultRequestAsyncCompletedEvent AsyncOpCompleted;

        event FaultRequestProgressChangedEvent ProgressChanged;
        
    }

    public delegate void FaultRequestAsyncCompletedEvent(object sender, IFaultRequestAsyncCompletedArgs args);

    public delegate void FaultRequestProgressChangedEvent(object sender, IFaultRequestProgressChangedArgs args);

    #endregion

    #region VehicleModeRequest

    /// <summary>
    /// Declares no events of its own, and Execute returns only the base IResults type.
    /// </summary>
    public interface IVehicleModeRequest : ICommand
    {
        IConnection Connection { get; set; }

        IResults Execute();

        void ExecuteAsync(object userState);
    }

    #endregion

    #region VehicleParameterUpdate

    /// <summary>
    /// Unlike the request commands, the vehicle is a settable property and Parameters is a get-only
    /// concrete List filled in place; it also implements IFingerprintable.
    /// </summary>
    public interface IVehicleParameterUpdate : ICommand, IFingerprintable
    {
        IVehicle Vehicle { get; set; }

        List<IParameter> Parameters { get; }

        IList<IDataSource> DataSources { get; }

        IConnection Connection { get; set; }
        IParameterUpdateProperties Properties { get; set; }

        /// <summary>
        /// Returns vehicle parameter update results, the same type the completion args expose as
        /// Result.
        /// </summary>
        IVehicleParameterUpdateResults Execute();

        void ExecuteAsync(object userState = null);

        event VehicleUpdateAsyncCompletedEvent AsyncOpCompleted;

        event VehicleParameterUpdateProgressChangedEvent ProgressChanged;
    }

    /// <summary>
    /// The completion args carry IVehicleParameterUpdateResults; the progress args carry per-node
    /// progress keyed by string.
    /// </summary>
    public delegate void VehicleUpdateAsyncCompletedEvent(object sender, IVehicleUpdateAsyncCompletedEventArgs args);

    public delegate void VehicleParameterUpdateProgressChangedEvent(object sender, IVehicleParameterUpdateProgressChangedArgs args);

    #endregion

    #region VehicleFaultClearing

    /// <summary>
    /// Declares no SetVehicle or DataSources; besides Connection its only input is the fault
    /// Filter.
    /// </summary>
    public interface IVehicleFaultClearing : ICommand
    {
        IFaultClearingResults Execute();

        void ExecuteAsync(object userState = null);

        IConnection Connection { get; set; }

        IFaultFilter Filter { get; set; }

        event VehicleFaultClearingAsyncCompletedEvent AsyncOpCompleted;

        event VehicleFaultClearingProgressChangedEvent ProgressChanged;
    }

    /// <summary>
    /// Completion args carry IFaultClearingResults; progress args hold only a percentage and user
    /// state.
    /// </summary>
    public delegate void VehicleFaultClearingAsyncCompletedEvent(object sender, IVehicleFaultClearingAsyncCompletedArgs args);

    public delegate void VehicleFaultClearingProgressChangedEvent(object sender, IVehicleFaultClearingProgressChangedArgs args);

    #endregion

    #region VehiclePowerStateRequest

    /// <summary>
    /// Takes only a Connection as input; Execute returns IVehiclePowerStateResult.
    /// </summary>
    public interface IVehiclePowerStateRequest : ICommand
    {
        IConnection Connection { get; set; }

        IVehiclePowerStateResult Execute();

        void ExecuteAsync(object userState);

        event VehiclePowerStateRequestAsyncCompletedEvent AsyncOpCompleted;

        event VehiclePowerStateRequestProgressChangedEvent ProgressChanged;
    }

    public delegate void VehiclePowerStateRequestAsyncCompletedEvent(object sender, IVehiclePowerStateRequestAsyncCompletedArgs args);

    public delegate void VehiclePowerStateRequestProgressChangedEvent(object sender, IVehiclePowerStateRequestProgressChangedArgs args);

    /// <summary>
    /// Contains possible values returned from the
    /// TEA2+ Engine Subsystem Power State parameter (PID 3814, 0xEE6).
    /// 
    /// The integer value of the enum members will be set to the parameter's value.
    /// </summary>
    public enum VehiclePowerStateValue
    {
        /// <summary>
        /// The adapter could not determine the state of the Power Relays.
        /// (Could not receive a node present response from the Engine.)
        /// </summary>
        Unknown = 0x0,

        /// <summary>
        /// The Power State Control commanded to switch power relays off.
        /// </summary>
        Off = 0x1,

        /// <summary>
        /// The Power State Control commanded to switch power relays on.
        /// </summary>
        On = 0x2,

        /// <summary>
        /// 0xF sits apart from 0 to 2; casting any other parameter value to this enum still
        /// succeeds in C#, giving a value with no named member.
        /// </summary>
        NotAvailable = 0xF
    }

    #endregion

    #region VehiclePowerStateControl

    /// <summary>
    /// The target node is given through SetNode with a TEA2+ node id, and PowerState uses the same
    /// VehiclePowerStateValue type that the power state request reads.
    /// </summary>
    public interface IVehiclePowerStateControl : ICommand
    {
        void SetNode(Torronix.ApciPlus.Tea2Plus.Entities.ITea2PlusNodeId nodeId);

        VehiclePowerStateValue PowerState { get; set; }

        /// <summary>
        /// The action type combines with PowerState to describe the control; how they interact is
        /// left to implementations.
        /// </summary>
        ControlAction Action { get; set; }

        IConnection Connection { get; set; }

        IResults Execute();

        void ExecuteAsync(object userState);

        event VehiclePowerStateControltAsyncCompletedEvent AsyncOpCompleted;

        event VehiclePowerStateControlProgressChangedEvent ProgressChanged;
    }

    public delegate void VehiclePowerStateControltAsyncCompletedEvent(object sender, IVehiclePowerStateControlAsyncCompletedArgs args);

    public delegate void VehiclePowerStateControlProgressChangedEvent(object sender, IVehiclePowerStateControlProgressChangedArgs args);

    #endregion
}
