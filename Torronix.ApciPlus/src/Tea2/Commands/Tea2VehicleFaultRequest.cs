/*
 * The Tea2 (J1587) vehicle fault request: reads the faults of every node of the vehicle from its
 * fault table (the regular fault codes, and the extended ones when asked for), with the times of
 * the faults when WantTimes is set. With DisableNetworkManagementMessages the node's broadcast is
 * stopped while its faults are read. A node that cannot be read is kept in the errors of the
 * result and the other nodes are still read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2Plus.Results;

namespace Torronix.ApciPlus.Tea2
{
    /// <summary>
    /// Reads fault codes node by node, either on the calling thread (Execute) or on its
    /// CommandThread (ExecuteAsync). CancelAsync is checked only between nodes.
    /// </summary>
    public class Tea2VehicleFaultRequest : IVehicleFaultRequest
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(Tea2VehicleFaultRequest));
        private readonly CommandThread thread = new CommandThread("Tea2 vehicle fault request");
        private IVehicle vehicle;

        public Tea2VehicleFaultRequest()
        {
            Priority = CommandThread.LowestPriority;
            // By default only the fault table is used, with no times and with the broadcast left
            // on.
            Properties = new FaultProperties(FaultProperty.UseFaultTable);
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
            // The user state given here comes back in every progress event and in the completion
            // event.
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new FaultRequestAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private IFaultResults Run(object userState)
        {
            IApciService service = CommandService.Get(Connection, this);
            ApciDef.ComProps comProps = CommandService.GetComProps(Connection);
            // This check runs after the service and com properties are fetched, so SetVehicle must
            // be called before Execute.
            if (vehicle == null)
            {
                throw new InvalidOperationException("The fault request has no vehicle.");
            }

            // A Properties object of another type, or null, falls back to the same default the
            // constructor sets.
            var properties = Properties as FaultProperties ?? new FaultProperties(FaultProperty.UseFaultTable);
            var faults = new List<IFault>();
            var errors = new List<Exception>();
            // Only nodes that are ITea2Node are read; the others are skipped without an error.
            List<ITea2Node> nodes = vehicle.Nodes.OfType<ITea2Node>().ToList();
            // Cancelling stops the loop before the next node, and the faults already read are
            // still returned.
            for (int i = 0; i < nodes.Count && !thread.IsCancelRequested; i++)
            {
                // Each node gets a fresh list, so each progress event carries only that node's
                // faults.
                var nodeFaults = new List<IFault>();
                try
                {
                    nodeFaults.AddRange(ReadFaults(service, comProps, nodes[i], properties));
                }
                catch (Exception e)
                {
                    // The error is logged, what the log returns is kept in the errors, and the
                    // loop goes on with the next node.
                    errors.Add(log.Both.Error(e));
                }

                faults.AddRange(nodeFaults);
                // With 3 nodes, progress goes 33, 66, 100. An empty node list skips the loop, so
                // this division never runs with a zero count.
                ProgressChanged?.Invoke(this, new FaultRequestProgressChangedArgs(nodeFaults, (i + 1) * 100 / nodes.Count, userState));
            }

            return new FaultResults(faults, errors);
        }

        private static IEnumerable<Fault> ReadFaults(IApciService service, ApciDef.ComProps comProps, ITea2Node node, FaultProperties properties)
        {
            bool wantTimes = properties.HasFlag(FaultProperty.WantTimes);
            bool disableBroadcast = properties.HasFlag(FaultProperty.DisableNetworkManagementMessages);
            var faultCodes = new List<ApciDef.FaultCode>();
            if (disableBroadcast)
            {
                // If disabling throws, the try is never entered, so no enable call follows.
                service.DisableBroadcast(node.Mid, comProps);
            }

            try
            {
                // Regular codes are read when HasFlag holds for UseFaultTable combined with
                // RegularFaultCodes, or whenever ExtendedFaultCodes is not asked for. A request
                // that names neither kind therefore still gets the regular codes.
                if (properties.HasFlag(FaultProperty.UseFaultTable | FaultProperty.RegularFaultCodes) || !properties.HasFlag(FaultProperty.ExtendedFaultCodes))
                {
                    // A null answer from the driver counts as no faults.
                    faultCodes.AddRange(service.ReadAllFaults(node.Mid, comProps, wantTimes) ?? new ApciDef.FaultCode[0]);
                }

                if (properties.HasFlag(FaultProperty.ExtendedFaultCodes))
                {
                    faultCodes.AddRange(service.ReadAllExtendedFaults(node.Mid, comProps, wantTimes) ?? new ApciDef.FaultCode[0]);
                }
            }
            finally
            {
                if (disableBroadcast)
                {
                    // This sits in finally so the node's broadcast is turned back on even when a
                    // read throws.
                    service.EnableBroadcast(node.Mid, comProps);
                }
            }

            // Select is lazy: the Fault objects are built only when the caller's AddRange runs,
            // inside the caller's try.
            return faultCodes.Select(code => new Fault(node.Id, code));
        }
    }
}
