using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Engine;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Models;
using Torronix.Apis.ProductCommunication.Adapter.J1939.OnlineStorageClientData;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Commands
{
    /// <summary>
    /// J1939FaultRequest.
    /// </summary>
    internal class J1939FaultRequest : J1939RequestBase, IFaultRequest, IVehicleFaultRequest
    {
        #region Private fields

        private IVehicle vehicle;
        private double progressEnd;
        private double progress;
        private J1939FaultRequestProperties faultProperties;
        private Task<IFaultResults> task;
        private CancellationToken cancellationToken;
        private CancellationTokenSource cancellationTokenSource;
        private const double NumberOfProgressStepsPerNode = 7;
        private const int ZeroDtcsGrandfathered = 0x7FFFF;
        private const int FaultDetectionTimeMs = 1500;
        private readonly IDictionary<byte, J1939Lamps> lamps = new Dictionary<byte, J1939Lamps>();
        /// <summary>
        /// How many faults of the node being read progress has already reported.
        /// </summary>
        private int reportedFaults;

        #endregion

        #region Public initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="J1939FaultRequest"/> class.
        /// </summary>
        /// <param name="log">The logger.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="j1939Engine">The j1939 engine.</param>
        /// <param name="acknowledgeCache">The acknowledge cache.</param>
        public J1939FaultRequest(
            ILog log,
            IConnection connection,
            IJ1939Engine j1939Engine,
            IJ1939AcknowledgeCache acknowledgeCache)
            : base(log, connection, j1939Engine, acknowledgeCache)
        {
            DataSources = new List<IDataSource>(0);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the datasource name.
        /// </summary>
        /// <value>
        /// The datasource name.
        /// </value>
        public IList<IDataSource> DataSources { get; }

        /// <summary>
        /// Gets or sets the priority. This property will be set before execution by ICommandManager to reflect required priority. For J1939 protocol this parameter is used for indicating the required wait time used when a busy- or reject- message has been received.
        /// </summary>
        /// <value>
        /// The priority. Unit [ms]
        /// </value>
        public int Priority { get; set; }

        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>
        /// The filter.
        /// </value>
        public IFaultFilter Filter { get; set; }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public IFaultProperties Properties
        {
            get
            {
                return this.faultProperties;
            }

            set
            {
                // Properties of any other type become null here, and RequestDtc reads
                // faultProperties without a null check.
                this.faultProperties = value as J1939FaultRequestProperties;
            }
        }

        #endregion

        #region Public events

        /// <summary>
        /// Is raied when an async operation has completed.
        /// </summary>
        public event FaultRequestAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Is raised when the progress got updated
        /// </summary>
        public event FaultRequestProgressChangedEvent ProgressChanged;

        #endregion

        #region Public methods

        /// <summary>
        /// Cancels the asynchronous.
        /// </summary>
        public void CancelAsync()
        {
            // Task and cancellationTokenSource are only created in ExecuteAsync, so there is
            // nothing to cancel before it has run.
            if (task == null || task.IsCompleted)
            {
                return;
            }

            if (task.IsCanceled)
            {
                return;
            }

            // The token stops a task that has not started yet and is checked between the
            // progress steps inside ExecuteFaultResults.
            cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Sets the vehicle.
        /// </summary>
        /// <param name="vehicle">The vehicle.</param>
        public void SetVehicle(IVehicle vehicle)
        {
            this.vehicle = vehicle;
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <returns>The fault results.</returns>
        public IFaultResults Execute()
        {
            this.Log.Trace(Constants.Trace.Entering);
            this.Log.Trace(Constants.Trace.Leaving);

            cancellationToken = CancellationToken.None;

            return this.ExecuteFaultResults();
        }

        /// <summary>
        /// Executes the specified user state.
        /// </summary>
        /// <param name="userState">State of the user.</param>
        public void ExecuteAsync(object userState)
        {
            this.Log.Trace(Constants.Trace.Entering);

            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;

            // The task is created and then started separately, so the token is assigned before any
            // work runs.
            task = new Task<IFaultResults>(() => this.ExecuteFaultResults(userState), cancellationToken);
            task.Start();

            this.Log.Trace(Constants.Trace.Leaving);
        }

        /// <summary>
        /// Sets the node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <exception cref="NotSupportedException">Always thrown.</exception>
        public void SetNode(INode node)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Executes the fault results.
        /// </summary>
        /// <returns>An IJ1939FaultResults instance.</returns>
        private IFaultResults ExecuteFaultResults(object userState = null)
        {
            this.Log.Trace(Constants.Trace.Entering);

            var result = new J1939FaultResults();
            var j1939FaultList = new List<IJ1939Fault>();
            progress = 0;
            lamps.Clear();

            try
            {
                // Without a connection an empty result is returned and reported through the
                // completion event.
                if (this.Connection == null)
                {
                    this.RaiseAsyncOpCompleted(new J1939FaultRequestAsyncCompletedArgs(result, false, null, userState));
                    return result;
                }

                // 255 is the J1939 global address. It is used when no vehicle nodes are known, so
                // one request reaches all units.
                byte globalAddress = 255;
                // The global request counts as one node for progress purposes.
                var numberOfNodes = vehicle != null && vehicle.Nodes.Any() ? vehicle.Nodes.Count : 1;

                // For example, 2 nodes give a progressEnd of 2 * 7 = 14.
                progressEnd = numberOfNodes * NumberOfProgressStepsPerNode;

                if (vehicle != null && vehicle.Nodes.Any())
                {
                    foreach (J1939Node unit in vehicle.Nodes)
                    {
                        j1939FaultList.AddRange(RequestDtc(unit.SA, userState));
                    }
                }
                else
                {
                    j1939FaultList.AddRange(RequestDtc(globalAddress, userState));
                }

                foreach (var fault in j1939FaultList)
                {
                    Log.Trace($"SA={fault.NodeId.SA,3}, Caption={fault.Caption}, FaultId={fault.Id}, Counter={fault.Counter}");
                }

                result = new J1939FaultResults(j1939FaultList, lamps);

                var eventArgs = new J1939FaultRequestAsyncCompletedArgs(result, false, null, userState);
                this.RaiseAsyncOpCompleted(eventArgs);
            }
            catch (OperationCanceledException)
            {
                var eventArgs = new J1939FaultRequestAsyncCompletedArgs(null, true, null, userState);
                this.RaiseAsyncOpCompleted(eventArgs);
            }
            catch (Exception ex)
            {
                var eventArgs = new J1939FaultRequestAsyncCompletedArgs(null, false, ex, userState);
                this.RaiseAsyncOpCompleted(eventArgs);
            }

            this.Log.Trace(Constants.Trace.Leaving);

            return result;
        }

        /// <summary>
        /// Receives the DTC.
        /// </summary>
        /// <param name="nodeAddress">The node address.</param>
        /// <param name="userState">State of the user.</param>
        /// <returns>Returns a list of faults.</returns>
        private List<IJ1939Fault> RequestDtc(byte nodeAddress, object userState)
        {
            this.Log.Trace(Constants.Trace.Entering);

            var j1939MessageResponses = new List<IJ1939Message>();
            var j1939FaultList = new List<IJ1939Fault>();
            IJ1939Message dm5Active = null;
            reportedFaults = 0;

            #region DM5

            // Request NACK for DM5 messages (this will implicitly also request DM5 responses
            // Active DTC information for diagnosis lamps
            var dm5Nack = RequestNack(nodeAddress, (int)J1939MessageIdentifier.DiagnosticReadiness);
            // DM5 is read unless the node explicitly rejected it. The first response is kept as
            // the per-category DTC counts that decide whether DM12, DM23, DM24, DM25 and DM27 are
            // requested.
            if (dm5Nack != J1939Acknowledge.NACK)
            {
                //DM5 for DTC information
                j1939MessageResponses.Clear();
                j1939MessageResponses.AddRange(J1939Engine.RequestPgn(nodeAddress, nodeAddress, (int)J1939MessageIdentifier.DiagnosticReadiness, (int)J1939MessageType.Query, FaultDetectionTimeMs, false));

                if (j1939MessageResponses.Any())
                {
                    dm5Active = j1939MessageResponses[0];
                }
            }

            #endregion

            #region DM1

            // DM1 is not probed for NACK first; it is requested whenever Active is set.
            if (faultProperties.HasFlag(J1939FaultProperties.Active))
            {
                // DM1 for DTC information
                j1939MessageResponses.Clear();
                j1939MessageResponses.AddRange(J1939Engine.RequestPgn(nodeAddress, nodeAddress, (int)J1939MessageIdentifier.DiagnosticMsgActiveTEMP, (int)J1939MessageType.Query, FaultDetectionTimeMs, false));

                foreach (var j1939Message in j1939MessageResponses)
                {
                    j1939FaultList.AddRange(this.ParseDtcData(j1939Message));

                    if (j1939Message.Response != null)
                    {
                        // Lamps are keyed by node address, so for a node the last DM1 response
                        // with data overwrites earlier ones.
                        lamps[nodeAddress] = new J1939Lamps(j1939Message.Response.Data);
                    }
                }
            }

            // Progress is reported after each message group even when the group was skipped, so
            // the percentage advances at the same rate for every node.
            IncrementProgress(j1939FaultList, userState);

            #endregion

            #region DM6

            // Request NACK for DM6 messages
            if (faultProperties.HasFlag(J1939FaultProperties.PreviouslyActive) &&
                RequestNack(nodeAddress, (int)J1939MessageIdentifier.DiagnosticMsgPrevActive) != J1939Acknowledge.NACK)
            {
                // DM6 for DTC information
                j1939MessageResponses.Clear();
                j1939MessageResponses.AddRange(J1939Engine.RequestPgn(nodeAddress, nodeAddress, (int)J1939MessageIdentifier.DiagnosticMsgPrevActive, (int)J1939MessageType.Query, FaultDetectionTimeMs, false));
                j1939FaultList.AddRange(j1939MessageResponses.SelectMany(this.ParseDtcData));
            }

            IncrementProgress(j1939FaultList, userState);

            #endregion

            #region DM12

            // Request NACK for DM12 messages
            if (ShouldRequestDtc(J1939FaultProperties.Pending, dm5Active, J1939RegulatedDtcCounts.Pending, nodeAddress, (int)J1939MessageIdentifier.DiagnosticMsgPending))
            {
                // DM12 for DTC information
                j1939MessageResponses.Clear();
                j1939MessageResponses.AddRange(J1939Engine.RequestPgn(nodeAddress, nodeAddress, (int)J1939MessageIdentifier.DiagnosticMsgPending, (int)J1939MessageType.Query, FaultDetectionTimeMs, false));
                j1939FaultList.AddRange(j1939MessageResponses.SelectMany(this.ParseDtcData));
            }

            IncrementProgress(j1939FaultList, userState);

            #endregion

            #region DM23

            // Request NACK for DM23 messages
            if (ShouldRequestDtc(J1939FaultProperties.EmissionPending, dm5Active, J1939RegulatedDtcCounts.EmissionPending, nodeAddress, (int)J1939MessageIdentifier.DiagnosticMsgEmissionPending))
            {
                // DM23 for DTC information
                j1939MessageResponses.Clear();
                j1939MessageResponses.AddRange(J1939Engine.RequestPgn(nodeAddress, nodeAddress, (int)J1939MessageIdentifier.DiagnosticMsgEmissionPending, (int)J1939MessageType.Query, FaultDetectionTimeMs, false));
                j1939FaultList.AddRange(j1939MessageResponses.SelectMany(this.ParseDtcData));
            }

            IncrementProgress(j1939FaultList, userState);
            #endregion

            #region DM24

            // Request NACK for DM24 messages
            if (ShouldRequestDtc(J1939FaultProperties.EmissionActive, dm5Active, J1939RegulatedDtcCounts.EmissionActive, nodeAddress, (int)J1939MessageIdentifier.DiagnosticMsgEmissionActive))
            {
                // DM24 for DTC information
                j1939MessageResponses.Clear();
                j1939MessageResponses.AddRange(J1939Engine.RequestPgn(nodeAddress, nodeAddress, (int)J1939MessageIdentifier.DiagnosticMsgEmissionActive, (int)J1939MessageType.Query, FaultDetectionTimeMs, false));
                j1939FaultList.AddRange(j1939MessageResponses.SelectMany(this.ParseDtcData));
            }

            IncrementProgress(j1939FaultList, userState);

            #endregion

            #region DM25

            // Request NACK for DM25 messages
            if (ShouldRequestDtc(J1939FaultProperties.EmissionPreviouslyActive, dm5Active, J1939RegulatedDtcCounts.EmissionPreviouslyActive, nodeAddress, (int)J1939MessageIdentifier.DiagnosticMsgEmissionPrevActive))
            {
                // DM25 for DTC information
                j1939MessageResponses.Clear();
                j1939MessageResponses.AddRange(J1939Engine.RequestPgn(nodeAddress, nodeAddress, (int)J1939MessageIdentifier.DiagnosticMsgEmissionPrevActive, (int)J1939MessageType.Query, FaultDetectionTimeMs, false));
                j1939FaultList.AddRange(j1939MessageResponses.SelectMany(this.ParseDtcData));
            }

            IncrementProgress(j1939FaultList, userState);

            #endregion

            #region DM27

            // Request NACK for DM27 messages
            if (ShouldRequestDtc(J1939FaultProperties.EmissionPermanent, dm5Active, J1939RegulatedDtcCounts.EmissionPermanent, nodeAddress, (int)J1939MessageIdentifier.DiagnosticMsgEmissionPermanent))
            {
                // DM27 for DTC information
                j1939MessageResponses.Clear();
                j1939MessageResponses.AddRange(J1939Engine.RequestPgn(nodeAddress, nodeAddress, (int)J1939MessageIdentifier.DiagnosticMsgEmissionPermanent, (int)J1939MessageType.Query, FaultDetectionTimeMs, false));
                j1939FaultList.AddRange(j1939MessageResponses.SelectMany(this.ParseDtcData));
            }

            IncrementProgress(j1939FaultList, userState);

            #endregion

            // Duplicates are removed according to the equality of the fault type, since the same
            // DTC can arrive in more than one DM message.
            var filteredJ1939FaultList = j1939FaultList.Distinct().ToList();

            this.Log.Trace($"Returned J1939 Faults for Node Address {nodeAddress}. Number of DTCs: {filteredJ1939FaultList.Count}");

            this.Log.Trace(Constants.Trace.Leaving);

            return filteredJ1939FaultList;
        }

        /// <summary>
        /// Shoulds the request DTC.
        /// </summary>
        /// <param name="faultProperties">The fault properties.</param>
        /// <param name="regulatedDtcCounts">The regulated DTC counts.</param>
        /// <param name="dtcFlag">The DTC flag.</param>
        /// <param name="nodeAddress">The node address.</param>
        /// <param name="pgn">The PGN.</param>
        /// <returns>Returns true if it should request DTC.</returns>
        private bool ShouldRequestDtc(J1939FaultProperties faultProperties, IJ1939Message regulatedDtcCounts, J1939RegulatedDtcCounts dtcFlag, byte nodeAddress, int pgn)
        {
            this.Log.Trace(Constants.Trace.Entering);

            var shouldRequestDtc = false;

            // The DM5 count is checked before the NACK probe, so a node that reports zero for this
            // category is never probed for this PGN.
            if (this.faultProperties.HasFlag(faultProperties) && HasFaults(regulatedDtcCounts, (int)dtcFlag))
            {
                shouldRequestDtc = !(RequestNack(nodeAddress, pgn) == J1939Acknowledge.NACK);
            }

            this.Log.Trace(Constants.Trace.Leaving);

            return shouldRequestDtc;
        }

        /// <summary>
        /// Check if DM5 has faults.
        /// </summary>
        /// <param name="regulatedDtcCounts">List of regulated dtc s that have faults.</param>
        /// <param name="dtcFlag">Type of faults that should be checked.</param>
        /// <returns>True if the message has faults, otherwise false.</returns>
        private bool HasFaults(IJ1939Message regulatedDtcCounts, int dtcFlag)
        {
            try
            {
                this.Log.Trace(Constants.Trace.Entering);

                // The DM5 byte is indexed by the numeric value of the flag, so each
                // J1939RegulatedDtcCounts value must be a byte offset into the DM5 data.
                var value = regulatedDtcCounts?.Response?.Data[dtcFlag];

                // Only counts from 1 to 250 count as faults. In J1939, byte values above 250 are
                // reserved for error or not-available indications, so they do not trigger a
                // request.
                return value != null && value != 0 && value <= 250;
            }
            finally
            {
                this.Log.Trace(Constants.Trace.Leaving);
            }
        }

        /// <summary>
        /// Requests the nack.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="pgn">The pgn.</param>
        /// <returns>Returns an acknowledge.</returns>
        private J1939Acknowledge RequestNack(byte address, int pgn)
        {
            this.Log.Trace(Constants.Trace.Entering);

            // Results are cached per address and PGN. A cached NA or NACK skips the probe on later
            // calls, so a node answers the probe at most once per cache entry.
            var acknowledgeCacheKey = new J1939AcknowledgeCacheKey(address, pgn);

            var acknowledge = AcknowledgeCache.Get(acknowledgeCacheKey);

            // If the acknowledge was not cached, send a PGN query and analyze the received NACK after timeout.
            if (!acknowledge.HasValue)
            {
                // Send a query and wait for all replies on the PNG Requesting Acknowledge.
                var acknowledgeResults = this.J1939Engine.RequestPgn(address, address, pgn, (int)J1939MessageType.Query, FaultDetectionTimeMs, true);

                // Only an explicit NAK control byte in the first reply counts as NACK. No reply or
                // any other reply gives NA, and the caller then goes on with the real request.
                acknowledge = this.ParseNackResponse(acknowledgeResults);

                this.AcknowledgeCache.Add(acknowledgeCacheKey, (J1939Acknowledge)acknowledge);
            }

            Log.Trace($"Acknowledge value: '{acknowledge}'.");

            this.Log.Trace(Constants.Trace.Leaving);
            return (J1939Acknowledge)acknowledge;
        }

        /// <summary>
        /// Parses the DTC data.
        /// </summary>
        /// <param name="j1939Msg">The j1939 message.</param>
        /// <returns>Returns a list of J1939 Faults.</returns>
        private IEnumerable<IJ1939Fault> ParseDtcData(IJ1939Message j1939Msg)
        {
            try
            {
                if (j1939Msg.Response == null)
                {
                    return Enumerable.Empty<IJ1939Fault>();
                }

                var j1939FaultByte = new byte[4];

                // The Length should be minimum 6.
                if (j1939Msg.Response.Data.Length < 6)
                {
                    // No faults where present.
                    return Enumerable.Empty<IJ1939Fault>();
                }

                if (j1939Msg.Response.Data.Length == 8)
                {
                    // Zero or 0x7FFFF DTCs grandfathered ( J1939-73, B.11).
                    var numberOfDtcs = j1939Msg.Response.Data[2] + (j1939Msg.Response.Data[3] << 8) + ((j1939Msg.Response.Data[4] >> 5) << 16);

                    // Both zero and the all-ones 19-bit value 0x7FFFF (bytes 2 and 3 at 0xFF, top
                    // three bits of byte 4 set) mean there are no DTCs, so an 8-byte frame with
                    // either value yields an empty list.
                    if (numberOfDtcs == 0 || numberOfDtcs == ZeroDtcsGrandfathered)
                    {
                        return Enumerable.Empty<IJ1939Fault>();
                    }
                }
                else if ((j1939Msg.Response.Data.Length - 2) % 4 != 0)
                {
                    return Enumerable.Empty<IJ1939Fault>();
                }

                var dataLamps = new J1939Lamps(j1939Msg.Response.Data);
                // The malfunction lamp state of the whole message is applied to every DTC parsed
                // from it.
                var isActive = dataLamps.MalfunctionIndicatorLamp.Active;

                var dtcsList = new List<J1939Fault>();

                // Records start after the two lamp bytes. An 8-byte frame skips the length check
                // above, so its trailing 2 bytes fail the i + 3 bound and only one DTC is read.
                for (var i = 2; i < j1939Msg.Response.Data.Length; i = i + 4)
                {
                    if (i + 3 < j1939Msg.Response.Data.Length)
                    {
                        Buffer.BlockCopy(j1939Msg.Response.Data, i, j1939FaultByte, 0, 4);

                        var j1939Dtc = new J1939Dtc(j1939FaultByte);

                        var j1939Fault = new J1939Fault(new J1939NodeId(j1939Msg.SourceAddress), j1939Dtc, isActive);

                        // Captions are filled in only when an IJ1939OnlineDataSource is present;
                        // otherwise they keep their defaults.
                        var dataSource = DataSources?.OfType<IJ1939OnlineDataSource>().FirstOrDefault();

                        if (dataSource != null)
                        {
                            j1939Fault.FmiCaption = dataSource.GetFmiCaption(j1939Dtc.Fmi);
                            j1939Fault.Caption = dataSource.GetSpnCaption(j1939Dtc.Spn);
                        }

                        j1939Fault.DtcStatus = GetDtcStatus(j1939Msg);

                        dtcsList.Add(j1939Fault);
                    }
                }

                return dtcsList;
            }
            catch (Exception ex)
            {
                this.Log.Error($"{ex}");
            }

            return Enumerable.Empty<IJ1939Fault>();
        }

        /// <summary>
        /// Gets the dtc status.
        /// </summary>
        /// <param name="j1939Msg">The j1939 message.</param>
        /// <returns>Returns a dtc status.</returns>
        private J1939Status GetDtcStatus(IJ1939Message j1939Msg)
        {
            // Any PGN not listed here falls back to Active.
            switch (j1939Msg.Pgn)
            {
                case (int)J1939MessageIdentifier.DiagnosticMsgActive:
                    return J1939Status.Active;

                case (int)J1939MessageIdentifier.DiagnosticMsgEmissionPermanent:
                    return J1939Status.EmissionPermanent;

                case (int)J1939MessageIdentifier.DiagnosticMsgEmissionPrevActive:
                    return J1939Status.EmissionRelatedPreviouslyActive;

                case (int)J1939MessageIdentifier.DiagnosticMsgEmissionActive:
                    return J1939Status.EmissionRelatedActive;

                case (int)J1939MessageIdentifier.DiagnosticMsgEmissionPending:
                    return J1939Status.EmissionRelatedPending;

                case (int)J1939MessageIdentifier.DiagnosticMsgPending:
                    return J1939Status.Pending;

                case (int)J1939MessageIdentifier.DiagnosticMsgPrevActive:
                    return J1939Status.PreviouslyActive;

                default:
                    return J1939Status.Active;
            }
        }

        /// <summary>
        /// Parses the nack response.
        /// </summary>
        /// <param name="messages">The messages.</param>
        /// <returns>Returns a J1939Acknowledge instance.</returns>
        private J1939Acknowledge ParseNackResponse(List<IJ1939Message> messages)
        {
            this.Log.Trace(Constants.Trace.Entering);

            try
            {
                // An empty reply list means no node answered within the timeout, and this is
                // treated as not rejected.
                if (!messages.Any())
                {
                    return J1939Acknowledge.NA;
                }

                var nackResponse = messages[0];

                if (nackResponse?.Response?.Data == null)
                {
                    return J1939Acknowledge.NA;
                }

                var response = nackResponse.Response.Data;

                if (response.Length > 0 && response[0] == (byte)J1939Control.ControlByteNak)
                {
                    return J1939Acknowledge.NACK;
                }

                return J1939Acknowledge.NA;
            }
            finally
            {
                this.Log.Trace(Constants.Trace.Leaving);
            }
        }

        /// <summary>
        /// Sums up the new progress percentage and notifies subscribers of the faults read since the
        /// last report.
        /// </summary>
        /// <param name="j1939FaultList">The j 1939 fault list.</param>
        /// <param name="userState">State of the user.</param>
        private void IncrementProgress(List<IJ1939Fault> j1939FaultList, object userState)
        {
            cancellationToken.ThrowIfCancellationRequested();

            progress++;

            if (progress > progressEnd)
            {
                Log.Trace("Progress was incremented beyond progress end. Make sure that 'NumberOfProgressStepsPerNode' constant is correct.");
            }

            // The percentage is capped at 100 so that extra increments never report more than
            // complete. With a progressEnd of 14, the 7th increment gives 50.
            var percentage = (int)Math.Min(100, 100 * progress / progressEnd);

            RaiseProgressChanged(new J1939FaultRequestProgressChangedArgs(j1939FaultList.Skip(reportedFaults).ToList(), percentage, userState));
            reportedFaults = j1939FaultList.Count;
        }

        /// <summary>
        /// Raises the <see cref="E:AsyncOpCompleted" /> event.
        /// </summary>
        /// <param name="eventArgs">The <see cref="J1939FaultRequestAsyncCompletedArgs"/> instance containing the event data.</param>
        protected virtual void RaiseAsyncOpCompleted(J1939FaultRequestAsyncCompletedArgs eventArgs)
        {
            this.AsyncOpCompleted?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Raises the <see cref="E:ProgressChanged" /> event.
        /// </summary>
        /// <param name="eventArgs">The <see cref="J1939FaultRequestProgressChangedArgs"/> instance containing the event data.</param>
        protected virtual void RaiseProgressChanged(J1939FaultRequestProgressChangedArgs eventArgs)
        {
            this.ProgressChanged?.Invoke(this, eventArgs);
        }

        #endregion
    }
}
