/*
 * Creates the Tea2Plus (ISO 14229 over ISO 15765 or DoIP) commands for a connection: node
 * request, faults and their clearing, parameter reading, writing and monitoring, and on-vehicle
 * tests. The commands it has none of throw NotSupportedException.
 */
using System;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Sessions;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Tea2Plus.Commands;
using Torronix.ApciPlus.Tea2Plus.Commands.Fault;
using Torronix.ApciPlus.Tea2Plus.Commands.NodeRequest;
using Torronix.ApciPlus.Tea2Plus.Commands.OnVehicleTestRequest;

namespace Torronix.ApciPlus.Tea2Plus
{
    /// <summary>
    /// The commands it does create get a connection: each parameterless overload uses the
    /// connection given to the constructor, and the other overloads use the one passed in. Nothing
    /// is cached, so every call returns a new command. Every create method from CreateFaultRequest
    /// to the end of the class throws NotSupportedException, whatever its arguments.
    /// </summary>
    internal sealed class Tea2PlusFactory : IFactory
    {
        /// <summary>
        /// The default connection for the parameterless overloads. It is stored as given, null
        /// included, and is never replaced, so all those overloads share it.
        /// </summary>
        private readonly IConnection connection;

        public Tea2PlusFactory(IConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Reading this property throws, because the factory has no session manager.
        /// </summary>
        public ISessionManager SessionManager => throw NotSupported(nameof(SessionManager));

        /// <summary>
        /// Most parameterless overloads just forward the stored connection to the overload that
        /// takes one, so the command is built in one place.
        /// </summary>
        public INodeRequest CreateNodeRequest()
        {
            return CreateNodeRequest(connection);
        }

        /// <summary>
        /// The node request takes the connection through its constructor, while the other commands
        /// get it through their Connection property.
        /// </summary>
        public INodeRequest CreateNodeRequest(IConnection connection)
        {
            return new Tea2PlusNodeRequest(connection);
        }

        public IVehicleFaultRequest CreateVehicleFaultRequest()
        {
            return CreateVehicleFaultRequest(connection);
        }

        public IVehicleFaultRequest CreateVehicleFaultRequest(IConnection connection)
        {
            // A null connection passes through unchecked; the command itself must cope with it.
            return new Tea2PlusVehicleFaultRequest { Connection = connection };
        }

        public IFaultClearing CreateFaultClearing()
        {
            return CreateFaultClearing(connection);
        }

        public IFaultClearing CreateFaultClearing(IConnection connection)
        {
            return new Tea2PlusFaultClearing { Connection = connection };
        }

        public IVehicleFaultClearing CreateVehicleFaultClearing()
        {
            return CreateVehicleFaultClearing(connection);
        }

        public IVehicleFaultClearing CreateVehicleFaultClearing(IConnection connection)
        {
            return new Tea2PlusVehicleFaultClearing { Connection = connection };
        }

        /// <summary>
        /// Goes through the one-argument overload, which leaves AbortOnError false.
        /// </summary>
        public IParameterRequest CreateParameterRequest()
        {
            return CreateParameterRequest(connection);
        }

        /// <summary>
        /// A parameter request made without the flag has AbortOnError set to false.
        /// </summary>
        public IParameterRequest CreateParameterRequest(IConnection connection)
        {
            return CreateParameterRequest(connection, false);
        }

        /// <summary>
        /// The only place where a caller chooses AbortOnError for a single parameter request.
        /// </summary>
        public IParameterRequest CreateParameterRequest(IConnection connection, bool abortOnError)
        {
            return new Tea2PlusParameterRequest { Connection = connection, AbortOnError = abortOnError };
        }

        /// <summary>
        /// Has no one-argument counterpart: it goes straight to the two-argument overload with the
        /// factory's connection and AbortOnError false.
        /// </summary>
        public IVehicleParameterRequest CreateVehicleParameterRequest()
        {
            return CreateVehicleParameterRequest(connection, false);
        }

        public IVehicleParameterRequest CreateVehicleParameterRequest(IConnection connection, bool abortOnError)
        {
            return new Tea2PlusVehicleParameterRequest { Connection = connection, AbortOnError = abortOnError };
        }

        /// <summary>
        /// Has only this parameterless form, so a vehicle parameter update always uses the
        /// factory's connection.
        /// </summary>
        public IVehicleParameterUpdate CreateVehicleParameterUpdate()
        {
            return new Tea2PlusVehicleParameterUpdate { Connection = connection };
        }

        /// <summary>
        /// The update, like the monitoring below, carries only a connection and no extra flag.
        /// </summary>
        public IParameterUpdate CreateParameterUpdate()
        {
            return CreateParameterUpdate(connection);
        }

        public IParameterUpdate CreateParameterUpdate(IConnection connection)
        {
            return new Tea2PlusParameterUpdate { Connection = connection };
        }

        public IParameterMonitoring CreateParameterMonitoring()
        {
            return CreateParameterMonitoring(connection);
        }

        public IParameterMonitoring CreateParameterMonitoring(IConnection connection)
        {
            return new Tea2PlusParameterMonitoring { Connection = connection };
        }

        /// <summary>
        /// Sets no connection: the on-vehicle test request is returned without one, and no overload
        /// takes a connection.
        /// </summary>
        public IOnVehicleTestRequest CreateOnVehicleTestRequest()
        {
            return new Tea2PlusOnVehicleTestRequest();
        }

        /// <summary>
        /// The test run, unlike the test request, gets a connection, so it is the one that talks to
        /// the vehicle.
        /// </summary>
        public IOnVehicleTestRun CreateOnVehicleTestRun()
        {
            return CreateOnVehicleTestRun(connection);
        }

        public IOnVehicleTestRun CreateOnVehicleTestRun(IConnection connection)
        {
            return new Tea2PlusOnVehicleTestRun { Connection = connection };
        }

        /// <summary>
        /// From here to the end, both overloads of each command throw, so there is no Tea2Plus
        /// version of any of these commands.
        /// </summary>
        public IFaultRequest CreateFaultRequest()
        {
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

        /// <summary>
        /// The name and the node are ignored, because the method throws before it uses them.
        /// </summary>
        public IParameter CreateParameter(string name, INode node)
        {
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
        /// The overload with a connection comes first here, but it throws just like the
        /// parameterless one.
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
        /// Returns the exception instead of throwing it, so each caller writes throw itself; this
        /// also lets SessionManager use a throw expression. The message names the member that was
        /// asked for.
        /// </summary>
        private static NotSupportedException NotSupported(string member)
        {
            return new NotSupportedException($"{member} is not available from the Tea2Plus factory.");
        }
    }
}
