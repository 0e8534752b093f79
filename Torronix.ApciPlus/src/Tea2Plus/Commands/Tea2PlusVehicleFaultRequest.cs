/*
 * The Tea2Plus vehicle fault request: reads the faults of every node of the vehicle by the status
 * mask of the filter (all statuses without one) and adds what the properties ask for: the DOID and
 * caption of each fault's failure component, the captions of status and failure type bytes, the
 * extended data records, and the order by severity. A node that cannot be read is kept in the
 * errors of the result and the other nodes are still read. ExecuteAsync reports the faults of
 * each node as they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2Plus.Commands.Fault;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Results;
using Torronix.ApciPlus.Utilities;
using ReadDTCInformation = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDTCInformation;

namespace Torronix.ApciPlus.Tea2Plus.Commands
{
    /// <summary>
    /// Reads every Tea2Plus node of the vehicle in turn: one DTC by status mask request, then the
    /// optional enrichment steps in ReadFaults. Errors of a whole node are collected, while errors
    /// of single extended data or severity requests are only logged.
    /// </summary>
    public class Tea2PlusVehicleFaultRequest : IVehicleFaultRequest
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(Tea2PlusVehicleFaultRequest));
        private readonly CommandThread thread = new CommandThread("Tea2Plus vehicle fault request");
        /// <summary>
        /// Set by SetVehicle. Run throws InvalidOperationException while it is null.
        /// </summary>
        private IVehicle vehicle;

        public Tea2PlusVehicleFaultRequest()
        {
            Priority = CommandThread.LowestPriority;
            Properties = new Tea2PlusFaultProperties(FaultProperty.EcuOwnedFault | FaultProperty.Status);
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public IList<IDataSource> DataSources { get; } = new List<IDataSource>();

        public IFaultFilter Filter { get; set; }

        public IFaultProperties Properties { get; set; }

        public event FaultRequestAsyncCompletedEvent AsyncOpCompleted;

        public event FaultRequestProgressChangedEvent ProgressChanged;

        public void SetVehicle(IVehicle vehicle)
        {
            this.vehicle = vehicle;
        }

        public IFaultResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new FaultRequestAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private IFaultResults Run(object userState)
        {
            IConnection connection = CommandTasks.Require(Connection, this);
            if (vehicle == null)
            {
                throw new InvalidOperationException("The fault request has no vehicle.");
            }

            IDiagnosticServices appLayer = CommandTasks.GetAppLayer(connection);
            ushort sa = CommandTasks.GetTesterAddress(connection);
            // If Properties is null or of another type, the defaults apply: ECU owned faults with
            // status only.
            var properties = Properties as Tea2PlusFaultProperties? ?? new Tea2PlusFaultProperties(FaultProperty.EcuOwnedFault | FaultProperty.Status);
            // Only a StatusFilter narrows the mask. Any other filter, or none, asks for all
            // statuses.
            DtcStatusByte mask = Filter is StatusFilter statusFilter ? statusFilter.DtcStatusByteCombination : DtcStatusByte.All;

            var faults = new List<IFault>();
            var errors = new List<Exception>();
            // Nodes of other types are skipped, and they do not count toward the progress
            // percentage.
            List<Tea2PlusNode> nodes = vehicle.Nodes.OfType<Tea2PlusNode>().ToList();
            for (int i = 0; i < nodes.Count && !thread.IsCancelRequested; i++)
            {
                List<Tea2PlusFault> nodeFaults;
                try
                {
                    nodeFaults = ReadFaults(appLayer, sa, nodes[i], mask, properties);
                }
                catch (Exception e)
                {
                    // The logged error is kept, and the node adds no faults but still gets its
                    // progress event.
                    errors.Add(log.Both.Error(e));
                    nodeFaults = new List<Tea2PlusFault>();
                }

                faults.AddRange(nodeFaults);
                // Each event carries only this node's faults. The percentage is integer, so with 3
                // nodes it runs 33, 66, 100.
                ProgressChanged?.Invoke(this, new FaultRequestProgressChangedArgs(nodeFaults.Cast<IFault>().ToList(), (i + 1) * 100 / nodes.Count, userState));
            }

            return new FaultResults(faults, errors);
        }

        private List<Tea2PlusFault> ReadFaults(IDiagnosticServices appLayer, ushort sa, Tea2PlusNode node, DtcStatusByte mask, Tea2PlusFaultProperties properties)
        {
            var faults = new List<Tea2PlusFault>();
            // Without EcuOwnedFault no request is sent, so every node yields an empty list.
            if ((properties.Flags & FaultProperty.EcuOwnedFault) == 0)
            {
                return faults;
            }

            // Physical addressing from the tester address to this node. The same AI is reused for
            // every later request to the node.
            var ai = new AI(sa, node.Id.PhysicalAddress, TAType.Physical);
            var byStatus = (ReadDTCInformation.DTCByStatusMaskConfirmParams)Request(appLayer, new ReadDTCInformation.RequestDTCByStatusMask { AddressInfo = ai, DTCStatusMask = mask });
            // A response with no record array counts as no faults.
            foreach (var record in byStatus.DTCandStatusRrecord ?? new ReadDTCInformation.DTCandStatus[0])
            {
                faults.Add(new Tea2PlusFault(node.Id, record.DTC, record.statusOfDtc));
            }

            // With no faults, none of the enrichment requests below are sent.
            if (faults.Count == 0)
            {
                return faults;
            }

            AddFailureComponents(node, faults, properties.Flags);
            AddCaptions(faults, properties.Flags);
            foreach (Tea2PlusFault fault in faults)
            {
                // This makes one request per fault for each record number. With no extended data
                // flags, no request is sent, but each fault still gets an empty ExtendedDatas.
                AddExtendedData(appLayer, ai, fault, properties);
            }

            if ((properties.Flags & FaultProperty.Priority) != 0)
            {
                faults = OrderBySeverity(appLayer, ai, faults, mask);
            }

            return faults;
        }

        private ReadDTCInformation.ConfirmParams Request(IDiagnosticServices appLayer, ReadDTCInformation.RequestParams request)
        {
            // CommandTasks.Run carries out the task before this returns. Callers cast the confirm
            // to the type that matches their request.
            var task = new ReadDtcTask(appLayer, request, Priority);
            CommandTasks.Run(task);
            return (ReadDTCInformation.ConfirmParams)task.ConfirmParameters;
        }

        private void AddFailureComponents(Tea2PlusNode node, List<Tea2PlusFault> faults, FaultProperty flags)
        {
            var source = DataSources.OfType<IFailureComponentDataSource>().FirstOrDefault();
            // Either Doid flag is enough, but nothing happens without a failure component source.
            if ((flags & (FaultProperty.Doid | FaultProperty.DoidTranslatedTexts)) == 0 || source == null)
            {
                return;
            }

            bool translated = (flags & FaultProperty.DoidTranslatedTexts) != 0;
            // Each distinct component key is asked for once, so faults that share a component
            // share its entry.
            IDictionary<ushort, IFailureComponentData> components = source.GetComponents(node.MswPartnumber, node.NodeName, faults.Select(FailureComponent).Distinct(), translated);
            foreach (Tea2PlusFault fault in faults)
            {
                // A null dictionary or a missing key leaves that fault's Doid and Caption unset.
                if (components != null && components.TryGetValue(FailureComponent(fault), out IFailureComponentData component))
                {
                    fault.Doid = component.Doid;
                    fault.Caption = component.Caption;
                    fault.CaptionAreTextsTranslated = component.AreTextsTranslated;
                }
            }
        }

        private static ushort FailureComponent(Tea2PlusFault fault)
        {
            // The failure type byte is ignored. For example, DTC bytes 0x12, 0x34, 0x56 give
            // component 0x1234, the same as 0x12, 0x34, 0x01.
            return (ushort)((fault.Dtc.HighByte << 8) | fault.Dtc.MiddleByte);
        }

        private void AddCaptions(List<Tea2PlusFault> faults, FaultProperty flags)
        {
            var source = DataSources.OfType<IDtcDataSource>().FirstOrDefault();
            if (source == null)
            {
                return;
            }

            if ((flags & FaultProperty.StatusByteTranslatedTexts) != 0)
            {
                // One status caption dictionary is shared by all faults. The translated flag is
                // true exactly when the source returned one.
                IDictionary<DtcStatusByte, string> statusCaptions = source.GetDtcStatusCaptions();
                foreach (Tea2PlusFault fault in faults)
                {
                    fault.DtcStatusByteCaptions = statusCaptions;
                    fault.DtcStatusByteCaptionsAreTextsTranslated = statusCaptions != null;
                }
            }

            if ((flags & FaultProperty.FailureTypeByteTranslatedTexts) != 0)
            {
                // One call covers all DTCs, and the result is keyed by failure type byte alone.
                IDictionary<byte, string> failureTypeCaptions = source.GetDtcFailureTypeCaptions(faults.Select(f => f.Dtc).ToArray());
                foreach (Tea2PlusFault fault in faults)
                {
                    // Faults whose failure type byte has no caption keep their default values.
                    if (failureTypeCaptions != null && failureTypeCaptions.TryGetValue(fault.Dtc.FailureTypeByte, out string caption))
                    {
                        fault.DtcFailureTypeByteTranslatedTexts = caption;
                        fault.FailureTypeByteTranslatedTextsAreTextsTranslated = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the records the properties name (all, or the two failure time stamps); a node
        /// that refuses keeps the fault without them and the refusal in the fault's records.
        /// </summary>
        private void AddExtendedData(IDiagnosticServices appLayer, AI ai, Tea2PlusFault fault, Tea2PlusFaultProperties properties)
        {
            var recordNumbers = new List<ExtendedDataRecordNumber>();
            // ExtendedData takes precedence: when both flags are set, only the chosen record
            // number is read and the two time stamp records are not.
            if ((properties.Flags & FaultProperty.ExtendedData) != 0)
            {
                recordNumbers.Add(properties.ExtendedDataRecordNumber);
            }
            else if ((properties.Flags & FaultProperty.LatestAndOldestOutOfOrderOccurrenceTimespan) != 0)
            {
                recordNumbers.Add(ExtendedDataRecordNumber.UtcTimestampDtcFirstFailed);
                recordNumbers.Add(ExtendedDataRecordNumber.UtcTimestampDtcEveryTimeFailed);
            }

            var extendedDatas = new ExtendedDatas();
            foreach (ExtendedDataRecordNumber recordNumber in recordNumbers)
            {
                try
                {
                    // A separate request is made per record number, so one that fails is only
                    // logged and the others are still read.
                    var confirm = (ReadDTCInformation.DTCExtendedDataRecordByDTCNumberConfirmParams)Request(appLayer,
                        new ReadDTCInformation.RequestDTCExtendedDataRecordByDTCNumber
                        {
                            AddressInfo = ai,
                            DTCMaskRecord = fault.Dtc,
                            DTCExtendedDataRecordNumber = (byte)recordNumber
                        });
                    foreach (IExtendedData data in ExtendedData.Parse(confirm.ExtendedData))
                    {
                        extendedDatas.Add(data);
                    }
                }
                catch (Exception e)
                {
                    log.Both.Error(e);
                }
            }

            // Set even when every request failed, so the fault holds an empty collection, not
            // null.
            fault.ExtendedDatas = extendedDatas;
        }

        private List<Tea2PlusFault> OrderBySeverity(IDiagnosticServices appLayer, AI ai, List<Tea2PlusFault> faults, DtcStatusByte mask)
        {
            try
            {
                // Asks for all three severity classes with the same status mask used for reading,
                // so it covers the same faults.
                var confirm = (ReadDTCInformation.DTCBySeverityMaskRecordConfirmParams)Request(appLayer,
                    new ReadDTCInformation.RequestDTCBySeverityMaskRecord
                    {
                        AddressInfo = ai,
                        DTCSeverityMask = DtcSeverity.MaintenanceOnly | DtcSeverity.CheckAtNextHalt | DtcSeverity.CheckImediately,
                        DTCStatusMask = mask
                    });
                // The key packs the three DTC bytes: 0x12, 0x34, 0x56 give 0x123456. If a DTC
                // comes back twice, its first severity is used.
                var severities = (confirm.DTCAndSeverityRecord ?? new ReadDTCInformation.DTCandSeverity[0])
                    .GroupBy(r => (uint)(r.DTC.HighByte << 16 | r.DTC.MiddleByte << 8 | r.DTC.FailureTypeByte))
                    .ToDictionary(g => g.Key, g => (int)g.First().DTCSeverity);
                // Faults that are missing from the response rank as 0. OrderByDescending is
                // stable, so faults with equal severity keep their read order.
                return faults.OrderByDescending(f => severities.TryGetValue((uint)(f.Dtc.HighByte << 16 | f.Dtc.MiddleByte << 8 | f.Dtc.FailureTypeByte), out int severity) ? severity : 0).ToList();
            }
            catch (Exception e)
            {
                // Any failure of the severity request keeps the faults in read order.
                log.Both.Error(e);
                return faults;
            }
        }
    }
}
