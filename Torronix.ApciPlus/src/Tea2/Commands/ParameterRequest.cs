/*
 * The Tea2 (J1587) parameter requests, of one node (ParameterRequest) or of the nodes of a vehicle
 * (VehicleParameterRequest): the data source tells, for the filter (PIDs, PPIDs or parameter codes
 * of the nodes), which parameters there are with their bindings, captions and descriptions; the
 * values are then read from the nodes through the driver, from its cache when UseParameterCache
 * is set. A parameter that cannot be read is kept in the errors of the result. ExecuteAsync
 * reports the parameters of each node as they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2.DataSource;

namespace Torronix.ApciPlus.Tea2
{
    /// <summary>
    /// Reads the parameters of the one node set by SetNode. The actual work is in the static Read,
    /// which VehicleParameterRequest shares with the node list of a vehicle.
    /// </summary>
    public class ParameterRequest : IParameterRequest
    {
        private readonly CommandThread thread = new CommandThread("Tea2 parameter request");
        private INode node;

        public ParameterRequest()
        {
            Priority = CommandThread.LowestPriority;
            // By default both definitions and values are requested. Values are read from the nodes
            // unless the caller replaces Properties with one lacking the Value flag.
            Properties = new ParameterProperties(ParameterProperty.Definition | ParameterProperty.Value);
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public IList<IDataSource> DataSources { get; } = new List<IDataSource>();

        public IFilterExpression<IParameterFilter> Filter { get; set; }

        public IParameterProperties Properties { get; set; }

        public IParameterContext ParameterContext { get; set; }

        public bool AbortOnError { get; set; }

        /// <summary>
        /// Lets the driver answer from the values it has cached for the node.
        /// </summary>
        public bool UseParameterCache { get; set; }

        public event ParameterRequestAsyncCompletedEvent AsyncOpCompleted;

        public event ParameterRequestProgressChangedEvent ProgressChanged;

        /// <summary>
        /// This must be called before Execute or ExecuteAsync; Run throws InvalidOperationException
        /// when no node is set.
        /// </summary>
        public void SetNode(INode node)
        {
            this.node = node;
        }

        public IParameterResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState = null)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new ParameterRequestAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private IParameterResults Run(object userState)
        {
            if (node == null)
            {
                throw new InvalidOperationException("The parameter request has no node.");
            }

            return Read(Connection, this, new List<INode> { node }, Filter, Properties, ParameterContext, AbortOnError, UseParameterCache, DataSources, thread,
                        (percentage, parameters) => ProgressChanged?.Invoke(this, new ParameterRequestProgressChangedArgs(parameters, percentage, userState)));
        }

        /// <summary>
        /// Builds parameters per Tea2 node from the data source's definitions, reads their values
        /// through the APCI service when asked to, and calls report with each node's parameters and
        /// a percentage. Errors are collected unless abortOnError is set.
        /// </summary>
        internal static IParameterResults Read(IConnection connection, object command, IList<INode> nodes, IFilterExpression<IParameterFilter> filter,
                                               IParameterProperties properties, IParameterContext context, bool abortOnError, bool useParameterCache,
                                               IList<IDataSource> dataSources, CommandThread thread, Action<int, IList<IParameter>> report)
        {
            // Throws InvalidOperationException for a null connection before the data source is
            // consulted.
            IApciService service = CommandService.Get(connection, command);
            ApciDef.ComProps comProps = CommandService.GetComProps(connection);
            // Only the first IParameterDataSource in the list is used, and any others are ignored.
            // Without one, the request fails before any node is contacted.
            var dataSource = dataSources.OfType<IParameterDataSource>().FirstOrDefault()
                             ?? throw new InvalidOperationException("The parameter request has no Tea2 parameter data source.");
            List<ITea2Node> tea2Nodes = nodes.OfType<ITea2Node>().ToList();
            // The caller's filter is used only when it is a SingleExpression. For any other
            // expression, or null, a filter is built from each Tea2 node's Mid, MSW and DS1 part
            // numbers, with no parameter codes.
            IParameterFilter parameterFilter = (filter as SingleExpression<IParameterFilter>)?.FilterObject
                                               ?? new ParameterFilter(tea2Nodes.Select(n => new MidMswDst1Tuple(n.Mid, n.MswPartnumber, n.Ds1Partnumber)).ToList(), (List<string>)null);
            IParameterPropertiesData data = dataSource.GetParameterPropertiesData(SearchProperties.All, parameterFilter);
            // A null Properties means values are read. Without the Value flag, parameters are
            // created from their definitions alone and the driver is never called.
            bool readValue = properties == null || properties.HasFlag(ParameterProperty.Value);

            var parameters = new List<Tea2Parameter>();
            var errors = new List<ParameterException>();
            // Errors of the data source belong to no node, so they are wrapped with a null node
            // id.
            errors.AddRange((data?.Errors ?? new List<Exception>()).Select(e => new ParameterException(null, e)));
            for (int i = 0; i < tea2Nodes.Count && !thread.IsCancelRequested; i++)
            {
                ITea2Node node = tea2Nodes[i];
                Dictionary<string, IParameterData> nodeParameters = null;
                // A node for which the data source returned nothing is skipped without a progress
                // report. With two nodes where the second is skipped, the last report is 50.
                if (data?.ParameterProperties == null || !data.ParameterProperties.TryGetValue(node.Mid, out nodeParameters))
                {
                    continue;
                }

                if (readValue)
                {
                    // The cache mode is set for each node before its reads: 1 lets the driver
                    // answer from its cache, 0 does not. It is set only when values are read.
                    service.SetCacheMode(node.Mid, (byte)(useParameterCache ? 1 : 0));
                }

                var read = new List<IParameter>();
                foreach (KeyValuePair<string, IParameterData> parameterData in nodeParameters)
                {
                    try
                    {
                        Tea2Parameter parameter = Tea2Parameters.Create(parameterData.Key, parameterData.Value);
                        if (readValue)
                        {
                            Tea2Parameters.Read(service, comProps, node.Mid, parameter);
                        }

                        // The source node is recorded so that each parameter names the node it
                        // came from, which MixedParameter merges and
                        // MixedParameterResults.Fill(INode) filters on.
                        parameter.AddSourceNode(node.Id);
                        parameters.Add(parameter);
                        // parameters collects everything for the result, while read holds only
                        // this node's parameters for the progress report.
                        read.Add(parameter);
                    }
                    catch (Exception e)
                    {
                        if (abortOnError)
                        {
                            // With abortOnError the first failing parameter ends the whole request
                            // with its exception. Parameters collected so far are not returned.
                            throw;
                        }

                        // Otherwise the failure is kept under the node id and the parameter code,
                        // and that parameter is left out of the results.
                        errors.Add(new ParameterException(node.Id, new Tea2ParameterId(parameterData.Key), e));
                    }
                }

                // Integer percentage over the Tea2 nodes: with 4 nodes the reports are 25, 50, 75
                // and 100.
                report((i + 1) * 100 / tea2Nodes.Count, read);
            }

            // The context is kept only when it is the Tea2 ParameterContext type; any other
            // IParameterContext ends up as null in the results.
            return new ParameterResults(parameters, errors) { ParameterContext = context as ParameterContext };
        }
    }

    /// <summary>
    /// The same request over every node of the vehicle set by SetVehicle. Nodes that are not Tea2
    /// nodes are skipped by ParameterRequest.Read.
    /// </summary>
    public class VehicleParameterRequest : IVehicleParameterRequest
    {
        private readonly CommandThread thread = new CommandThread("Tea2 vehicle parameter request");
        private IVehicle vehicle;

        public VehicleParameterRequest()
        {
            Priority = CommandThread.LowestPriority;
            Properties = new ParameterProperties(ParameterProperty.Definition | ParameterProperty.Value);
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public IList<IDataSource> DataSources { get; } = new List<IDataSource>();

        public IFilterExpression<IParameterFilter> Filter { get; set; }

        public IParameterProperties Properties { get; set; }

        public IParameterContext ParameterContext { get; set; }

        public bool AbortOnError { get; set; }

        /// <summary>
        /// Lets the driver answer from the values it has cached for the nodes.
        /// </summary>
        public bool UseParameterCache { get; set; }

        public event ParameterRequestAsyncCompletedEvent AsyncOpCompleted;

        public event ParameterRequestProgressChangedEvent ProgressChanged;

        public void SetVehicle(IVehicle vehicle)
        {
            this.vehicle = vehicle;
        }

        public IParameterResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState = null)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new ParameterRequestAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private IParameterResults Run(object userState)
        {
            // SetVehicle must be called before running, or Run throws InvalidOperationException.
            if (vehicle == null)
            {
                throw new InvalidOperationException("The vehicle parameter request has no vehicle.");
            }

            // The vehicle's node list is read when the request runs, so nodes added after
            // SetVehicle are included.
            return ParameterRequest.Read(Connection, this, vehicle.Nodes, Filter, Properties, ParameterContext, AbortOnError, UseParameterCache, DataSources, thread,
                                         (percentage, parameters) => ProgressChanged?.Invoke(this, new ParameterRequestProgressChangedArgs(parameters, percentage, userState)));
        }
    }
}
