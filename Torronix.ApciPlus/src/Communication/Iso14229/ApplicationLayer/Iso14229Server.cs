/*
 * Exposes one ECU, identified by a server address on a connection, as blocking calls for session
 * control, reset, DTC clear and read, data read and write, output control, routines and security
 * access. Every public method follows the same sequence: it resolves the application layer and
 * tester address from the connection, builds a task for the service, runs it through a TaskDriver
 * and inspects the task's State after Execute returns. A failed task rethrows its own exception
 * when it has one; otherwise a generic exception naming the service is thrown. Methods that return
 * data also check that the task produced it.
 */
using System;
using System.Linq;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Services;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.SecurityAccess;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler;
using Torronix.ApciPlus.Tea2Plus;
using Torronix.ApciPlus.Tea2Plus.Tasks;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer
{
    /// <summary>
    /// Iso14229 ECU Server.
    /// </summary>
    public class Iso14229Server : IIso14229Server
    {
        /// <summary>
        /// Every task this class builds is given this same priority value of 0.
        /// </summary>
        private const int Priority = 0;
        /// <summary>
        /// Kept for the object's lifetime and used on each call to look up both the tester address
        /// and the application layer, so neither of them is cached here.
        /// </summary>
        private readonly IConnection connection;
        /// <summary>
        /// The ECU's address, passed to every task next to the tester address.
        /// </summary>
        private readonly ushort serverAddress;

        /// <summary>
        /// Read from the connection on each access, so every method, and every task it builds, uses
        /// the tester address the connection holds at that moment.
        /// </summary>
        private ushort TesterAddress => ConnectionToAddress<TesterAddress>.Instance.Get(connection);

        /// <summary>
        /// Resolves the application layer for the connection through the broker on every call. The
        /// cast throws InvalidCastException if the broker hands back something other than
        /// DiagnosticServices.
        /// </summary>
        private DiagnosticServices GetAppLayer() => (DiagnosticServices)CommunicationBroker.Instance.GetIso14229(connection);  

        /// <summary>
        /// Only ReportDtcByStatusMask uses this bundle. The other services pass the same three
        /// values (tester address, server address and Functional) to their task constructors
        /// directly.
        /// </summary>
        private AI GetAddressInfo() => new AI(TesterAddress, serverAddress, TAType.Functional);

        /// <summary>
        /// Fallback for a task that ended Failed without recording an exception; the service name
        /// in the message tells which call failed.
        /// </summary>
        private static Exception UnexpectedServiceFailure(string service)
        {
            return new Exception($"Unexpected failure for {service}.");
        }

        /// <summary>
        /// Used when the task succeeded but the expected result, such as a seed or a confirm, is
        /// missing.
        /// </summary>
        private static Exception Unexpected(string message) { return new Exception(message); }

        /// <summary>
        /// Construct a Iso 14229 server
        /// </summary>
        /// <param name="connection">The connection to the ECU.</param>
        /// <param name="serverAddress">The Server address of the ECU.</param>
        public Iso14229Server(IConnection connection, ushort serverAddress)
        {
            // The constructor only stores the two values and then resolves the application layer
            // once, so a connection without an Iso14229 layer fails here rather than on the first
            // service call.
            this.connection = connection;
            this.serverAddress = serverAddress;

            // early test to ensure we can get the protocol layer.
            GetAppLayer();
        }

        /// <summary>
        ///     Handles the ClearDiagnosticInformation service to clear stored DTCs.
        /// </summary>
        /// <param name="groupOfDtc">Group of DTCs</param>
        public void ClearDiagnosticInformation(Dtc groupOfDtc)
        {
            // Nothing is returned; success simply means the task did not end in the Failed state.
            var task = new ClearDiagnosticInformationTask(GetAppLayer(),
                TesterAddress,
                serverAddress, TAType.Functional, groupOfDtc, Priority);

            // The using block disposes the driver after the result is read, including when an
            // exception is thrown inside it.
            using (var taskDriver = new TaskDriver(task))
            {
                taskDriver.Execute();

                // Only the Failed state is treated as an error; any other final state counts as
                // success.
                if (task.State == TaskState.Failed)
                {
                    if (task.Exception != null)
                    {
                        throw task.Exception;
                    }
                    throw UnexpectedServiceFailure("ClearDiagnosticInformation");
                }
            }
        }

        /// <summary>
        ///     Handles the DiagnosticSessionControl service to change the ECU's diagnostic session.
        /// </summary>
        /// <param name="sessionType"></param>
        public void DiagnosticSessionControl(SessionType sessionType)
        {
            var task = new DiagnosticSessionControlTask(GetAppLayer(), TesterAddress, serverAddress, TAType.Functional, false, sessionType, Priority);

            using (var taskDriver = new TaskDriver(task))
            {
                taskDriver.Execute();

                if (task.State == TaskState.Failed)
                {
                    if (task.Exception != null)
                    {
                        throw task.Exception;
                    }
                    throw UnexpectedServiceFailure("DiagnosticSessionControl");
                }
            }
        }

        /// <summary>
        ///     Handles the ECUReset service to reset the ECU.
        /// </summary>
        /// <param name="subfunction"></param>
        public void EcuReset(ECUResetSubfunction subfunction)
        {
            // The task takes the subfunction as a raw byte, so the enum's numeric value is what
            // goes into the request.
            var task = new EcuResetTask(GetAppLayer(), TesterAddress, serverAddress, TAType.Functional, false, (byte)subfunction, Priority);

            using (var taskDriver = new TaskDriver(task))
            {
                taskDriver.Execute();

                if (task.State == TaskState.Failed)
                {
                    if (task.Exception != null)
                    {
                        throw task.Exception;
                    }
                    throw UnexpectedServiceFailure("ECUReset");
                }
            }
        }

        /// <summary>
        ///     Handles the InputOutputControlByIdentifier service to change output value of ECU.
        /// </summary>
        /// <param name="identifier">The DID of the signal.</param>
        /// <param name="controlAction">Control action to perform</param>
        /// <param name="data">Data to control the signal with.</param>
        /// <returns>The control status record.</returns>
        public byte[] InputOutputControlByIdentifier(ushort identifier, ControlAction controlAction,
            byte[] data)
        {
            // The data bytes are handed to the task unchanged; the result is the control status
            // record taken from the ECU's reply.
            var task = new InputOutputControlTask(GetAppLayer(),
                TesterAddress,
                serverAddress, TAType.Functional, identifier, controlAction, data, Priority);

            using (var taskDriver = new TaskDriver(task))
            {
                taskDriver.Execute();

                if (task.State == TaskState.Failed)
                {
                    if (task.Exception != null)
                    {
                        throw task.Exception;
                    }
                    throw UnexpectedServiceFailure("InputOutputControlByIdentifier");
                }
                // A successful task that left ControlStatusRecord null is turned into an
                // exception, so callers never get null back.
                if (task.ControlStatusRecord == null)
                {
                    throw Unexpected("No controlStatusRecord returned for InputOutputControlByIdentifier.");
                }
                return task.ControlStatusRecord;
            }
        }

        /// <summary>
        ///     Handles the ReadDataByIdentifier service to retrieve signal value(s) from ECU.
        /// </summary>
        /// <param name="identifier">The DIDs of the signals.</param>
        /// <returns>The data records for one DID in the same order that the DIDs occurred in the request message.</returns>
        public byte[] ReadDataByIdentifier(ushort identifier)
        {
            // The task accepts a list of identifiers, but this method always sends exactly one,
            // which is why only a single positive confirm is read below.
            var task = new ReadDataByIdentifierTask(
                GetAppLayer(),
                TesterAddress,
                serverAddress,
                TAType.Functional,
                new[] { identifier },
                Priority);

            using (var taskDriver = new TaskDriver(task))
            {
                taskDriver.Execute();

                if (task.State == TaskState.Failed)
                {
                    if (task.Exception != null)
                    {
                        throw task.Exception;
                    }
                    throw UnexpectedServiceFailure("ReadDataByIdentifier");
                }

                // A null SinglePositiveConfirm after a task that did not fail is treated as an
                // error.
                var confirm = task.SinglePositiveConfirm;
                if (confirm == null)
                {
                    throw Unexpected("No Confirm parameters for ReadDataByIdentifier.");
                }

                var dataRecord = confirm.DataRecord;
                if (dataRecord == null)
                {
                    throw Unexpected("No data record for ReadDataByIdentifier.");
                }

                // The record must hold at least the two identifier bytes echoed by the ECU. A
                // shorter record raises DidDataException carrying the requested identifier and the
                // raw bytes.
                if (dataRecord.Length < 2)
                {
                    throw new DidDataException(identifier, dataRecord, 0, "No identifier in response when requesting");
                }

                // The first two bytes form the identifier, high byte first: bytes 0xF1 and 0x90
                // give 0xF190.
                var actualIdentifier = (ushort)((dataRecord[0] << 8) | dataRecord[1]);

                // A reply for a different identifier is rejected rather than returned as this
                // identifier's value. On a match, the two identifier bytes are dropped: a record
                // F1 90 01 02 for 0xF190 returns 01 02, and a record of exactly two bytes returns
                // an empty array.
                if (actualIdentifier != identifier)
                {
                    throw new DidDataException(identifier, dataRecord, 0, $"Unexpected response DID {actualIdentifier} when requesting");
                }

                // Remove DID fragment from value before returning it.
                return dataRecord.Skip(2).ToArray();
            }
        }

        /// <summary>
        /// Reports DTC by DTCStatus, in this case applied to mask.
        /// </summary>
        /// <param name="statusMask">Mask where a bit is set for each DTC status to be considered</param>
        /// <returns>Status for current DTCs satisfying the criteria</returns>
        public ApplicationLayer.ReadDTCInformation.DTCByStatusMaskConfirmParams ReportDtcByStatusMask(
            DtcStatusByte statusMask)
        {
            var appLayer = GetAppLayer();
            // Unlike the other services, the request parameters are built here, from the mask and
            // the address bundle from GetAddressInfo, and then handed to ReadDtcTask.
            var requestParams = new ReadDTCInformation.RequestDTCByStatusMask
            {
                AddressInfo = GetAddressInfo(),
                DTCStatusMask = statusMask,
            };

            // ReadDtcTask keeps whatever confirm parameters it receives, so the result can be read
            // back from ConfirmParameters after Execute.
            var task = new ReadDtcTask(appLayer, requestParams, Priority);

            using (var taskDriver = new TaskDriver(task))
            {
                taskDriver.Execute();

                if (task.State == TaskState.Failed)
                {
                    if (task.Exception != null)
                    {
                        throw task.Exception;
                    }
                    throw UnexpectedServiceFailure("ReportDtcByStatusMask");
                }

                // The as cast yields null both when no confirm arrived and when the confirm is of
                // another ReadDTCInformation type; both cases throw below.
                var confirm = task.ConfirmParameters as ReadDTCInformation.DTCByStatusMaskConfirmParams;
                if (confirm == null)
                {
                    throw Unexpected("No Confirm parameters for ReportDtcByStatusMask.");
                }
                return confirm;
            }
        }

        /// <summary>
        ///     Handles the RoutineControl service to start, stop or query a routine.
        /// </summary>
        /// <param name="identifier">The routine identifier.</param>
        /// <param name="routineControlType">Type of request, Start/Stop/Query.</param>
        /// <param name="data">Input data to the routine.</param>
        /// <returns>Output data from the routine.</returns>
        public byte[] RoutineControl(ushort identifier, RoutineControlType routineControlType, byte[] data)
        {
            // MinimumStatusRecordLength is set to 0, so the task is given no minimum length for
            // the routine status record.
            var task = new RoutineControlTask(GetAppLayer(),
                TesterAddress, 
                serverAddress, TAType.Functional, routineControlType, identifier, data, Priority)
            { MinimumStatusRecordLength = 0 };

            using (var taskDriver = new TaskDriver(task))
            {
                taskDriver.Execute();

                if (task.State == TaskState.Failed)
                {
                    if (task.Exception != null)
                    {
                        throw task.Exception;
                    }
                    throw UnexpectedServiceFailure("RoutineControl");
                }
                // Unlike the other data-returning methods, this one returns the status record
                // without a null check.
                return task.RoutineStatusRecord;
            }
        }

        /// <summary>
        ///     Handles the SecurityAccess service to obtain a seed to use in the key calculation.
        /// </summary>
        /// <param name="securityLevel">The security level to request the seed for. The security level should be odd.</param>
        /// <returns>The seed, or null if the ECU is already unlocked.</returns>
        public byte[] SecurityAccessRequestSeed(byte securityLevel)
        {
            // The seed request goes out with the level as given and an empty data array;
            // SecurityAccessSendKey later sends the key on the level one higher.
            var task = new SecurityAccessTask(GetAppLayer(),
                TesterAddress,
                serverAddress, TAType.Functional, securityLevel, new byte[] { }, Priority);

            using (var taskDriver = new TaskDriver(task))
            {
                taskDriver.Execute();

                if (task.State == TaskState.Failed)
                {
                    if (task.Exception != null)
                    {
                        throw task.Exception;
                    }
                    throw UnexpectedServiceFailure("SecurityAccess.RequestSeed");
                }

                // A null Seed after success is turned into an exception, so this method never
                // returns null.
                if (task.Seed == null)
                {
                    throw Unexpected("No Seed returned for SecurityAccessRequestSeed.");
                }
                return task.Seed;
            }
        }

        /// <summary>
        ///     Handles the SecurityAccess service to unlock the ECU.
        /// </summary>
        /// <param name="securityLevel">The security level to unlock. The security level requested must be odd.</param>
        /// <param name="key">The key value calculated from the seed.</param>
        public void SecurityAccessSendKey(byte securityLevel, byte[] key)
        {
            // The caller passes the same odd level used for the seed request, and the key is sent
            // on the next level up: level 1 sends on 2, and level 3 sends on 4. The byte cast
            // wraps, so 255 gives 0.
            var evenSecurityLevel = (byte)(securityLevel + 1);

            // The key bytes are passed unchanged. Nothing is returned, so success means only that
            // the task did not end Failed.
            var task = new SecurityAccessTask(GetAppLayer(),
                TesterAddress,
                serverAddress, TAType.Functional, evenSecurityLevel, key, Priority);

            using (var taskDriver = new TaskDriver(task))
            {
                taskDriver.Execute();

                if (task.State == TaskState.Failed)
                {
                    if (task.Exception != null)
                    {
                        throw task.Exception;
                    }
                    throw UnexpectedServiceFailure("SecurityAccess.SendKey");
                }
            }
        }

        /// <summary>
        ///     Handles the WriteDataByIdentifier service to write signal value(s) from ECU.
        /// </summary>
        /// <param name="identifier">The DID of the signal.</param>
        /// <param name="data">The data to write.</param>
        public void WriteDataByIdentifier(ushort identifier, byte[] data)
        {
            // The flag and the data are passed to the task unchanged; as with the other void
            // services, only a Failed state is reported, by exception.
            var task = new WriteDataByIdentifierTask(GetAppLayer(),
                TesterAddress,
                serverAddress,
                TAType.Functional,
                false,
                identifier,
                data,
                Priority);

            using (var taskDriver = new TaskDriver(task))
            {
                taskDriver.Execute();

                if (task.State == TaskState.Failed)
                {
                    if (task.Exception != null)
                    {
                        throw task.Exception;
                    }
                    throw UnexpectedServiceFailure("WriteDataByIdentifier");
                }
            }
        }
    }
}
