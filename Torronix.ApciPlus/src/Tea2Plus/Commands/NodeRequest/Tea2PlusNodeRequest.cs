/*
 * The Tea2Plus node request: finds the nodes on the connection with a functional tester present
 * and reads from each the identification its properties ask for (system name F197, application
 * software F181 and data F182 identification, hardware identification F191 with the ECU serial
 * number F18C, chassis identification 0100 and VIN F190), plus the node name captions from a data
 * source. A read that a node refuses is kept in the identification's exceptions. A filter limits
 * the result to the named nodes or addresses. ExecuteAsync reports each node as it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Results;
using Torronix.ApciPlus.Tea2Plus.Tasks;

namespace Torronix.ApciPlus.Tea2Plus.Commands.NodeRequest
{
    /// <summary>
    /// Run finds the nodes and applies the id filter. It then reads each node, applies the name
    /// filter after reading, and finally adds captions to the nodes kept.
    /// </summary>
    public class Tea2PlusNodeRequest : INodeRequest
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(Tea2PlusNodeRequest));
        private readonly CommandThread thread = new CommandThread("Tea2Plus node request");

        public Tea2PlusNodeRequest()
        {
            Priority = CommandThread.LowestPriority;
        }

        public Tea2PlusNodeRequest(IConnection connection)
            : this()
        {
            Connection = connection;
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public IList<IDataSource> DataSources { get; } = new List<IDataSource>();

        public INodeRequestProperties Properties { get; set; }

        public INodeRequestFilter Filter { get; set; }

        public event NodeRequestAsyncCompletedEvent AsyncOpCompleted;

        public event NodeRequestProgressChangedEvent ProgressChanged;

        public INodeResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState = null)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new NodeRequestAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private INodeResults Run(object userState)
        {
            IConnection connection = CommandTasks.Require(Connection, this);
            // Properties of any other INodeRequestProperties type, or null, fall back to the
            // default flags, AllExceptCaptions.
            NodeProperties flags = (Properties as NodeRequestProperties ?? new NodeRequestProperties()).Flags;
            // Only NodeNameFilter and NodeIdFilter are understood. Any other filter leaves both
            // null, so every found node is returned.
            var nameFilter = Filter as NodeNameFilter;
            var idFilter = Filter as NodeIdFilter;

            var findNodes = new FindNodesTask(CommandTasks.GetAppLayer(connection), CommandTasks.GetTesterAddress(connection), Priority);
            CommandTasks.Run(findNodes);
            // Distinct, using Tea2PlusNodeId equality, drops a node found more than once, so it is
            // read only once.
            List<Tea2PlusNodeId> nodeIds = findNodes.GetResult().Distinct().ToList();
            if (idFilter?.Nodes != null)
            {
                // The id filter is applied before reading, so excluded nodes receive no read
                // requests.
                nodeIds = nodeIds.Where(id => idFilter.Nodes.Contains(id)).ToList();
            }

            var nodes = new List<INode>();
            // Cancel is checked only between nodes. Nodes already read are still returned and
            // still get captions.
            for (int i = 0; i < nodeIds.Count && !thread.IsCancelRequested; i++)
            {
                // A name filter forces the system-name read even when NodeName is not in flags,
                // because the filter compares names after reading.
                Tea2PlusNode node = ReadNode(new NodeReader(connection, nodeIds[i].PhysicalAddress, Priority), nodeIds[i], flags, nameFilter != null);
                // A node is dropped unless some filter name Equals its NodeName. The node has
                // already been read in full, and a dropped node gives no progress report.
                if (nameFilter?.NodeNames != null && !nameFilter.NodeNames.Any(name => name.Equals(node.NodeName)))
                {
                    continue;
                }

                nodes.Add(node);
                // The percentage uses the index among all ids, so dropped nodes leave gaps. For
                // example, with 4 ids where the second is dropped, the reports are 25, 75 and 100.
                ProgressChanged?.Invoke(this, new NodeRequestProgressChangedArgs(new List<INode> { node }, (i + 1) * 100 / nodeIds.Count, userState));
            }

            // Every entry was built by ReadNode as a Tea2PlusNode, so the cast holds.
            AddNodeNameCaptions(nodes.Cast<Tea2PlusNode>(), flags);
            return new NodeResults(nodes);
        }

        private static Tea2PlusNode ReadNode(NodeReader server, Tea2PlusNodeId nodeId, NodeProperties flags, bool needsNodeName)
        {
            var identification = new EcuIdentification();
            var node = new Tea2PlusNode(nodeId) { Identification = identification };

            // Each block tests its own bit. AllExceptCaptions and AllWithCaptions both read every
            // identifier, while None reads nothing unless a name filter is set.
            if ((flags & NodeProperties.NodeName) != 0 || needsNodeName)
            {
                identification.NodeName = Read(server, DataIdentifier.systemNameOrEngineTypeDataIdentification, identification,
                                               (data, index) => VehicleAndEcuIdentification.CreatFromSystemNameOrEngineType(data, ref index));
            }

            if ((flags & NodeProperties.SoftwareComponents) != 0)
            {
                identification.SoftwareComponents = Read(server, DataIdentifier.applicationSoftwareIdentification, identification,
                                                         (data, index) => VehicleAndEcuIdentification.CreateFromApplicationIdentification(data, ref index, null));
                // This is the part number of the first MSW-type software component. It is null
                // when the read failed or no MSW component is listed.
                node.MswPartnumber = identification.SoftwareComponents?.FirstOrDefault(c => c.ModuleType == ModuleType.MSW)?.PartNumber;
            }

            if ((flags & NodeProperties.DataComponents) != 0)
            {
                identification.DataComponents = Read(server, DataIdentifier.applicationDataIdentification, identification,
                                                     (data, index) => VehicleAndEcuIdentification.CreateFromApplicationIdentification(data, ref index, null));
            }

            if ((flags & NodeProperties.HardwareComponents) != 0)
            {
                identification.HardwareComponents = Read(server, DataIdentifier.vehicleManufacturerECUHardwareNumber, identification,
                                                         (data, index) => VehicleAndEcuIdentification.CreateFromHWIdentification(data, ref index));
                // The serial number is read only when the hardware parsed to
                // Tea2PlusHardwareComponents with at least one component, and it goes into the
                // first component only.
                if (identification.HardwareComponents is Tea2PlusHardwareComponents hardware && hardware.Components.Count > 0)
                {
                    // Decodes every byte from index to the end as ISO Latin-1, then trims trailing
                    // NULs and spaces.
                    hardware.Components[0].SerialNumber = Read(server, DataIdentifier.ecuSerialNumber, identification,
                                                               (data, index) => VehicleAndEcuIdentification.IsoLatin1.GetString(data, index, data.Length - index).TrimEnd('\0', ' '));
                }
            }

            if ((flags & NodeProperties.ChassisId) != 0)
            {
                identification.ChassisId = Read(server, DataIdentifier.chassisIdentification, identification,
                                                (data, index) => VehicleAndEcuIdentification.CreateFromChassisIdentification(data, ref index));
            }

            if ((flags & NodeProperties.VIN) != 0)
            {
                identification.VIN = Read(server, DataIdentifier.VIN, identification,
                                          (data, index) => VehicleAndEcuIdentification.CreateFromVIN(data, ref index));
            }

            return node;
        }

        /// <summary>
        /// Reads one data identifier and builds its entity from the data after the identifier; a
        /// refused or broken read is kept in the identification and gives null.
        /// </summary>
        private static T Read<T>(NodeReader server, DataIdentifier identifier, EcuIdentification identification, Func<byte[], int, T> create)
            where T : class
        {
            try
            {
                return create(server.ReadDataByIdentifier((ushort)identifier), 0);
            }
            catch (Exception e)
            {
                // Any exception, whether from the read or from create, is logged and kept, so a
                // failing identifier does not stop the node's other reads or the other nodes.
                log.Both.Error(e);
                identification.Exceptions.Add(e);
                return null;
            }
        }

        /// <summary>
        /// Reads the data identifiers of one node.
        /// </summary>
        private sealed class NodeReader
        {
            private readonly IConnection connection;
            private readonly ushort address;
            private readonly int priority;

            public NodeReader(IConnection connection, ushort address, int priority)
            {
                this.connection = connection;
                this.address = address;
                this.priority = priority;
            }

            public byte[] ReadDataByIdentifier(ushort identifier)
            {
                // The app layer and tester address are looked up from the connection on every read
                // rather than stored.
                return CommandTasks.ReadDataByIdentifier(CommandTasks.GetAppLayer(connection), CommandTasks.GetTesterAddress(connection), address, identifier, priority);
            }
        }

        private void AddNodeNameCaptions(IEnumerable<Tea2PlusNode> nodes, NodeProperties flags)
        {
            // Only the first caption source is used. Without the NodeNameCaption bit or a source,
            // nodes get no captions.
            var captionSource = DataSources.OfType<INodeNameCaptionSource>().FirstOrDefault();
            if ((flags & NodeProperties.NodeNameCaption) == 0 || captionSource == null)
            {
                return;
            }

            // Nodes whose name read failed or was not requested have no name to look up and are
            // skipped.
            foreach (Tea2PlusNode node in nodes.Where(n => n.NodeName != null))
            {
                try
                {
                    ((EcuIdentification)node.Identification).NodeNameCaptions = captionSource.GetCaptions(node.NodeName);
                }
                catch (Exception e)
                {
                    log.Both.Error(e);
                    // A caption failure is logged and kept on the node instead of being thrown, so
                    // the other nodes still get captions.
                    node.Identification.Exceptions.Add(e);
                }
            }
        }
    }
}
