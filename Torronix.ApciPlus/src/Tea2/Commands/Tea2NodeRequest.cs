/*
 * The Tea2 (J1587) node request: asks the driver for every MID on the J1587 bus with its
 * identification (make, serial number, hardware, software and data set part numbers). With
 * Components the sub-assemblies (hardware, software and data set) of each node are read too, and
 * with Parameters the node's parameters (see ParameterRequest). ExecuteAsync reports each node as
 * it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2.Entities;
using Torronix.ApciPlus.Tea2Plus.Results;

namespace Torronix.ApciPlus.Tea2
{
    public class Tea2NodeRequest : INodeRequest
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(Tea2NodeRequest));
        /// <summary>
        /// The sub-assembly types read for each node, in this order; each is read in its own try,
        /// so one failing type does not stop the others.
        /// </summary>
        private static readonly ModuleType[] SubAssemblyTypes = { ModuleType.subHW, ModuleType.subSW, ModuleType.subDst };
        private readonly CommandThread thread = new CommandThread("Tea2 node request");

        public Tea2NodeRequest(IConnection connection)
        {
            Connection = connection;
            Priority = CommandThread.LowestPriority;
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
            IApciService service = CommandService.Get(Connection, this);
            ApciDef.ComProps comProps = CommandService.GetComProps(Connection);
            // Properties that are not NodeRequestProperties, null included, fall back to the flags
            // of a default NodeRequestProperties.
            NodeProperties flags = (Properties as NodeRequestProperties ?? new NodeRequestProperties()).Flags;
            // A null answer from the driver is treated as an empty bus, so the request returns no
            // nodes and reports no progress.
            ApciDef.MidInfo[] midInfos = service.GetAllMids(comProps, null, null) ?? new ApciDef.MidInfo[0];
            var nodes = new List<INode>();
            // Cancellation is checked before each MID; a cancelled run returns the nodes read so
            // far.
            for (int i = 0; i < midInfos.Length && !thread.IsCancelRequested; i++)
            {
                var node = new Tea2Node(midInfos[i]);
                if ((flags & NodeProperties.Components) != 0)
                {
                    ReadSubAssemblies(service, comProps, node);
                }

                if ((flags & NodeProperties.Parameters) != 0)
                {
                    ReadParameters(node);
                }

                nodes.Add(node);
                // Each report carries only the node just read, with an integer percentage: with 4
                // MIDs it gives 25, 50, 75 and 100.
                ProgressChanged?.Invoke(this, new NodeRequestProgressChangedArgs(new List<INode> { node }, (i + 1) * 100 / midInfos.Length, userState));
            }

            return new NodeResults(nodes);
        }

        /// <summary>
        /// A failing type is logged and kept in the node's Identification.Exceptions instead of
        /// thrown, so the node is still returned. The cast throws InvalidCastException when
        /// Components is not a Components instance.
        /// </summary>
        private static void ReadSubAssemblies(IApciService service, ApciDef.ComProps comProps, Tea2Node node)
        {
            var components = (Components)node.Identification.Components;
            foreach (ModuleType type in SubAssemblyTypes)
            {
                try
                {
                    // A null list of part numbers counts as none; each part number is added with
                    // null in the other two fields.
                    foreach (string partNumber in service.ReadSubAssemblyPartNumber(node.Mid, (byte)type, comProps) ?? new string[0])
                    {
                        components.Add(type, null, partNumber, null);
                    }
                }
                catch (Exception e)
                {
                    node.Identification.Exceptions.Add(log.Both.Error(e));
                }
            }
        }

        /// <summary>
        /// Parameters are read by a separate ParameterRequest that takes this request's connection,
        /// priority and data sources and runs synchronously on the current thread.
        /// </summary>
        private void ReadParameters(Tea2Node node)
        {
            var request = new ParameterRequest { Connection = Connection, Priority = Priority };
            foreach (IDataSource dataSource in DataSources)
            {
                request.DataSources.Add(dataSource);
            }

            request.SetNode(node);
            // The filter limits the read to this node's MID together with its MSW and DS1 part
            // numbers.
            request.Filter = new SingleExpression<IParameterFilter>(new ParameterFilter(new List<MidMswDst1Tuple> { new MidMswDst1Tuple(node.Mid, node.MswPartnumber, node.Ds1Partnumber) }, (List<string>)null));
            try
            {
                // A failure here is logged and kept on the node, which is still added to the
                // results.
                request.Execute().Fill(node);
            }
            catch (Exception e)
            {
                node.Identification.Exceptions.Add(log.Both.Error(e));
            }
        }
    }
}
