/*
 * Creates the Tea2 (J1587) commands for a connection: node request, faults and their clearing,
 * parameter reading and writing. The commands it has none of throw NotSupportedException.
 */
using System;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Sessions;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Tea2
{
    /// <summary>
    /// Hands out Tea2 command objects tied to the connection given at construction. Each
    /// parameterless Create method forwards to its overload with that stored connection, so a
    /// caller can also bind a command to another connection. Members this factory does not serve
    /// throw the exception built by NotSupported instead of returning null.
    /// </summary>
    internal sealed class Tea2Factory : IFactory
    {
        /// <summary>
        /// The connection the parameterless overloads use. It is set only in the constructor and
        /// stored as given, with no null check.
        /// </summary>
        private readonly IConnection connection;

        public Tea2Factory(IConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Reading this property throws at once, so a caller can't get a null session manager and
        /// fail later.
        /// </summary>
        public ISessionManager SessionManager => throw NotSupported(nameof(SessionManager));

        public INodeRequest CreateNodeRequest()
        {
            return CreateNodeRequest(connection);
        }

        public INodeRequest CreateNodeRequest(IConnection connection)
        {
            return new Tea2NodeRequest(connection);
        }

        public IVehicleFaultRequest CreateVehicleFaultRequest()
        {
            return CreateVehicleFaultRequest(connection);
        }

        public IVehicleFaultRequest CreateVehicleFaultRequest(IConnection connection)
        {
            // Unlike the other commands here, this one gets its connection through a property
            // initializer rather than its constructor.
            return new Tea2VehicleFaultRequest { Connection = connection };
        }

        public IFaultClearing CreateFaultClearing()
        {
            return CreateFaultClearing(connection);
        }

        public IFaultClearing CreateFaultClearing(IConnection connection)
        {
            return new Tea2FaultClearing(connection);
        }

        public IVehicleFaultClearing CreateVehicleFaultClearing()
        {
            return CreateVehicleFaultClearing(connection);
        }

        public IVehicleFaultClearing CreateVehicleFaultClearing(IConnection connection)
        {
            return new Tea2VehicleFaultClearing(connection);
        }

        public IParameterRequest CreateParameterRequest()
        {
            return CreateParameterRequest(connection);
        }

        /// <summary>
        /// The chain is CreateParameterRequest() to this overload to the two-argument one, so every
        /// request made without an explicit flag has AbortOnError set to false.
        /// </summary>
        public IParameterRequest CreateParameterRequest(IConnection connection)
        {
            return CreateParameterRequest(connection, false);
        }

        public IParameterRequest CreateParameterRequest(IConnection connection, bool abortOnError)
        {
            return new ParameterRequest { Connection = connection, AbortOnError = abortOnError };
        }

        public IVehicleParameterRequest CreateVehicleParameterRequest()
        {
            // Goes straight to the two-argument overload with AbortOnError false, because there is
            // no overload that takes only a connection.
            return CreateVehicleParameterRequest(connection, false);
        }

        public IVehicleParameterRequest CreateVehicleParameterRequest(IConnection connection, bool abortOnError)
        {
            return new VehicleParameterRequest { Connection = connection, AbortOnError = abortOnError };
        }

        public IVehicleParameterUpdate CreateVehicleParameterUpdate()
        {
            // Only the parameterless form exists, so a vehicle parameter update always uses the
            // factory's own connection.
            return new Tea2VehicleParameterUpdate(connection);
        }

        public IParameterUpdate CreateParameterUpdate()
        {
            return CreateParameterUpdate(connection);
        }

        public IParameterUpdate CreateParameterUpdate(IConnection connection)
        {
            return new Tea2ParameterUpdate(connection);
        }

        public IParameterMonitoring CreateParameterMonitoring()
        {
            // Both monitoring overloads throw, whatever connection is passed.
            throw NotSupported(nameof(CreateParameterMonitoring));
        }

        public IParameterMonitoring CreateParameterMonitoring(IConnection connection)
        {
            throw NotSupported(nameof(CreateParameterMonitoring));
        }

        public IOnVehicleTestRequest CreateOnVehicleTestRequest()
        {
            throw NotSupported(nameof(CreateOnVehicleTestRequest));
        }

        public IOnVehicleTestRun CreateOnVehicleTestRun()
        {
            throw NotSupported(nameof(CreateOnVehicleTestRun));
        }

        public IOnVehicleTestRun CreateOnVehicleTestRun(IConnection connection)
        {
            throw NotSupported(nameof(CreateOnVehicleTestRun));
        }

        public IFaultRequest CreateFaultRequest()
        {
            // Single-node fault reading is not offered here; faults for the vehicle come from
            // CreateVehicleFaultRequest.
            throw NotSupported(nameof(CreateFaultRequest));
        }

        public IFaultRequest CreateFaultRequest(IConnection connection)
        {
            throw NotSupported(nameof(CreateFaultRequest));
        }

        public IFaultCountRequest CreateFaultCountRequest()
        {
            throw NotSupported(nameof(CreateFaultCountRequest));
        }

        public IFaultCountRequest CreateFaultCountRequest(IConnection connection)
        {
            throw NotSupported(nameof(CreateFaultCountRequest));
        }

        public IParameter CreateParameter(string name, INode node)
        {
            // Throws without looking at name or node, so passing null arguments gives the same
            // NotSupportedException.
            throw NotSupported(nameof(CreateParameter));
        }

        public IParameterProperties CreateParameterProperties(ParameterProperty flags)
        {
            throw NotSupported(nameof(CreateParameterProperties));
        }

        public IParameterControl CreateParameterControl()
        {
            throw NotSupported(nameof(CreateParameterControl));
        }

        public IParameterControl CreateParameterControl(IConnection connection)
        {
            throw NotSupported(nameof(CreateParameterControl));
        }

        public IVehicleModeRequest CreateVehicleModeRequest()
        {
            throw NotSupported(nameof(CreateVehicleModeRequest));
        }

        public IVehicleModeRequest CreateVehicleModeRequest(IConnection connection)
        {
            throw NotSupported(nameof(CreateVehicleModeRequest));
        }

        public IVehiclePowerStateRequest CreateVehiclePowerStateRequest()
        {
            throw NotSupported(nameof(CreateVehiclePowerStateRequest));
        }

        public IVehiclePowerStateRequest CreateVehiclePowerStateRequest(IConnection connection)
        {
            throw NotSupported(nameof(CreateVehiclePowerStateRequest));
        }

        public IFingerprintRequest CreateFingerprintRequest()
        {
            throw NotSupported(nameof(CreateFingerprintRequest));
        }

        public IFingerprintRequest CreateFingerprintRequest(IConnection connection)
        {
            throw NotSupported(nameof(CreateFingerprintRequest));
        }

        public IActivateDtco CreateActivateDtco()
        {
            throw NotSupported(nameof(CreateActivateDtco));
        }

        public IActivateDtco CreateActivateDtco(IConnection connection)
        {
            throw NotSupported(nameof(CreateActivateDtco));
        }

        /// <summary>
        /// Both power state control overloads throw; this one ignores the connection it is given.
        /// </summary>
        public IVehiclePowerStateControl CreateVehiclePowerStateControl(IConnection connection)
        {
            throw NotSupported(nameof(CreateVehiclePowerStateControl));
        }

        public IVehiclePowerStateControl CreateVehiclePowerStateControl()
        {
            throw NotSupported(nameof(CreateVehiclePowerStateControl));
        }

        /// <summary>
        /// Returns the exception instead of throwing it, so callers write throw NotSupported(...).
        /// That lets the same helper serve statement bodies and the throw expression in
        /// SessionManager. For example, NotSupported(nameof(CreateFaultRequest)) gives the message
        /// "CreateFaultRequest is not available from the Tea2 factory."
        /// </summary>
        private static NotSupportedException NotSupported(string member)
        {
            return new NotSupportedException($"{member} is not available from the Tea2 factory.");
        }
    }
}
