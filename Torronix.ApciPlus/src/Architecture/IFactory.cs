using System;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Sessions;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture
{
    // Summary:
    //     Factory class for all ApciPlus API commands.
    public interface IFactory
    {
        // Summary:
        //     Create a Node Request service.
        //
        // Returns:
        //     A node request service.
        INodeRequest CreateNodeRequest();
        //
        // Summary:
        //     Create a Node Request service.
        //
        // Parameters:
        //   connection:
        //     The connection that the service should use.
        //
        // Returns:
        //     A node request service.
        INodeRequest CreateNodeRequest(IConnection connection);
        //
        // Summary:
        //     Create a Fault Request service.
        //
        // Returns:
        //     A fault request service.
        IFaultRequest CreateFaultRequest();
        //
        // Summary:
        //     Create a fault request service.
        //
        // Parameters:
        //   connection:
        //     The connection that the service should use.
        //
        // Returns:
        //     A fault request service.
        IFaultRequest CreateFaultRequest(IConnection connection);
        //
        // Summary:
        //     Create a Vehicle Fault Request service.
        //
        // Returns:
        //     A vehicle fault request service.
        IVehicleFaultRequest CreateVehicleFaultRequest();
        //
        // Summary:
        //     Create a vehicle fault request  service.
        //
        // Parameters:
        //   connection:
        //     Connection that the service should use.
        //
        // Returns:
        //    A vehicle fault request service.
        IVehicleFaultRequest CreateVehicleFaultRequest(IConnection connection);
        //
        // Summary:
        //     Create a Fault Count Request service.
        //
        // Returns:
        //     A fault count request service.
        IFaultCountRequest CreateFaultCountRequest();
        //
        // Summary:
        //     Create a fault count request service.
        //
        // Parameters:
        //   connection:
        //     Connection that the sercive should use.
        //
        // Returns:
        //     A fault count request service.
        IFaultCountRequest CreateFaultCountRequest(IConnection connection);
        //
        // Summary:
        //     Create a Fault Clearing service
        //
        // Returns:
        //     A fault clearing service.
        IFaultClearing CreateFaultClearing();
        //
        // Summary:
        //     Create a Fault cleaning service.
        //
        // Parameters:
        //   connection:
        //     The connection that the service should use.
        //
        // Returns:
        //     A fault cleaning service.
        IFaultClearing CreateFaultClearing(IConnection connection);
        //
        // Summary:
        //     Create a Vehicle Fault Clearing service
        //
        // Returns:
        //     A vehicle fault clearing service.
        IVehicleFaultClearing CreateVehicleFaultClearing();
        //
        // Summary:
        //     Create a Vehicle Fault Clearing service.
        //
        // Parameters:
        //   connection:
        //     The connection that the service should use.
        //
        // Returns:
        //     A vehicle fault clearing service.
        IVehicleFaultClearing CreateVehicleFaultClearing(IConnection connection);
        //
        // Summary:
        //     Create a Parameter Request service.
        //
        // Returns:
        //     A parameter request service.
        IParameterRequest CreateParameterRequest();
        //
        // Summary:
        //    Create a Parameter Request service
        //
        // Parameters:
        //   connection:
        //     The connection that the service should use.
        //
        // Returns:
        //     A parameter request service.
        IParameterRequest CreateParameterRequest(IConnection connection, bool abortOnError);
        //
        // Summary:
        //     Create a Vehicle Parameter Request service
        //
        // Parameters:
        //   connection:
        //     The connection that the service should use.
        //
        // Returns:
        //     A vehicle parameter request service.
        IVehicleParameterRequest CreateVehicleParameterRequest(IConnection connection, bool abortOnError);
        //
        // Summary:
        //    Create a Vehicle Parameter Request service
        //
        // Returns:
        //     A vehicle parameter request service.
        IVehicleParameterRequest CreateVehicleParameterRequest();
        //
        // Summary:
        //    Create a Vehicle Parameter Update service
        //
        // Returns:
        //     A vehicle parameter update service.
        IVehicleParameterUpdate CreateVehicleParameterUpdate();
        //
        // Summary:
        //     Create a Parameter Request service
        //
        // Parameters:
        //   connection:
        //     The connection that the service should use.
        //
        // Returns:
        //     A parameter request service.
        IParameterRequest CreateParameterRequest(IConnection connection);
        //
        // Summary:
        //     Create a Parameter Update service
        //
        // Returns:
        //     A parameter update service.
        IParameterUpdate CreateParameterUpdate();
        //
        // Summary:
        //     Create a Parameter Update service
        //
        // Parameters:
        //   connection:
        //     The connection that the service should use.
        //
        // Returns:
        //     A parameter update service.
        IParameterUpdate CreateParameterUpdate(IConnection connection);
        //
        // Summary:
        //     Create a Parameter Monitoring service
        //
        // Returns:
        //     A parameter monitoring service.
        IParameterMonitoring CreateParameterMonitoring();
        //
        // Summary:
        //     Create a Parameter Monitoring service
        //
        // Parameters:
        //   connection:
        //     The connection that the service should use.
        //
        // Returns:
        //     A parameter monitoring service.
        IParameterMonitoring CreateParameterMonitoring(IConnection connection);
        //
        // Summary:
        //     Create a parameter service
        //
        // Parameters:
        //   name:
        //     Name of the parameter
        //
        //   node:
        //     Node that the parameter belongs to
        //
        // Returns:
        //    A parameter
        IParameter CreateParameter(string name, INode node);
        //
        // Summary:
        //     Create a parameter properties service
        //
        // Parameters:
        //   flags:
        //     Flags that the parameter properties object should use, this serves as an opaque ID to the data sources
        //
        // Returns:
        //    A parameter properties
        IParameterProperties CreateParameterProperties(ParameterProperty flags);
        //
        // Summary:
        //     Create a OnVehicleTestRequest service
        //
        // Returns:
        //    A OnVehicleTestRequest
        IOnVehicleTestRequest CreateOnVehicleTestRequest();
        //
        // Summary:
        //     Create a OnVehicleTestRun service
        //
        // Returns:
        //    A OnVehicleTestRun
        IOnVehicleTestRun CreateOnVehicleTestRun();
        //
        // Summary:
        //     Create a OnVehicleTestRun service
        //
        // Parameters:
        //   connection:
        //     Connection that the service should use
        //
        // Returns:
        //     A OnVehicleTestRun
        IOnVehicleTestRun CreateOnVehicleTestRun(IConnection connection);
        //
        // Summary:
        //     Create a ParameterControl service
        //
        // Returns:
        //    A ParameterControl
        IParameterControl CreateParameterControl();
        //
        // Summary:
        //     Create a ParameterControl service
        //
        // Parameters:
        //   connection:
        //     Connection that the service should use
        //
        // Returns:
        //    A ParameterControl
        IParameterControl CreateParameterControl(IConnection connection);
        //
        // Summary:
        //     Create a vehicle mode service
        //
        // Returns:
        //     A vehicle mode request.
        IVehicleModeRequest CreateVehicleModeRequest();
        //
        // Summary:
        //     Create a vehicle mode request service.
        //
        // Parameters:
        //   connection:
        //     The connection that the service should use.
        //
        // Returns:
        //     A vehicle mode request.
        IVehicleModeRequest CreateVehicleModeRequest(IConnection connection);
        //
        // Summary:
        //     Create a vehicle power state service.
        //
        // Returns:
        //     A vehicle power state request.
        IVehiclePowerStateRequest CreateVehiclePowerStateRequest();
        //
        // Summary:
        //     Create a vehicle power state service.
        //
        // Parameters:
        //   connection:
        //     The connection that the service should use.
        //
        // Returns:
        //     A vehicle power state request.
        IVehiclePowerStateRequest CreateVehiclePowerStateRequest(IConnection connection);
        /// <summary>
        /// Create a fingerprint request service
        /// </summary>
        /// <returns>A fingerprint request</returns>
        IFingerprintRequest CreateFingerprintRequest();
        /// <summary>
        /// Create a fingerprint request service
        /// </summary>
        /// <param name="connection"> The connection the service should use</param>
        /// <returns>A fingerprint request</returns>
        IFingerprintRequest CreateFingerprintRequest(IConnection connection);
        //
        // Summary:
        //     Create a Activation of Diagnostic Trouble Code (DTC)
        //
        // Returns:
        //    An ActivateDtco
        IActivateDtco CreateActivateDtco();
        //
        // Summary:
        //     Create a Activation of Diagnostic Trouble Code (DTC)
        //
        // Parameters:
        //   connection:
        //     Connection that the service should use
        //
        // Returns:
        //    An ActivateDtco
        IActivateDtco CreateActivateDtco(IConnection connection);
        //
        // Summary:
        //     Get a session manager.
        //
        // Returns:
        //     A session manager.
        ISessionManager SessionManager { get; }
        //
        // Summary:
        //     Create a Vehicle Power State Control service
        //
        // Parameters:
        //   connection:
        //     The connection that the service should use.
        //
        // Returns:
        //     A vehicle power state control service.
        IVehiclePowerStateControl CreateVehiclePowerStateControl(IConnection connection);

        //
        // Summary:
        //     Create a Vehicle Power State Control service
        //
        // Returns:
        //     A vehicle power state control service.
        IVehiclePowerStateControl CreateVehiclePowerStateControl();
    }
}
