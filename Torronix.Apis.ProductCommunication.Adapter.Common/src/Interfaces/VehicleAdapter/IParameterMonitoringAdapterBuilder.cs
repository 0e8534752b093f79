/*
 * Builder of the adapter that reads parameter values of one node again and again until stopped.
 */
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    internal interface IParameterMonitoringAdapterBuilder : IAdapterBuilderBase
    {
        /// <summary>
        /// Sets the node to monitor.
        /// </summary>
        IParameterMonitoringAdapterBuilder WithNode(Node node);

        /// <summary>
        /// Sets the parameter codes to monitor.
        /// </summary>
        IParameterMonitoringAdapterBuilder WithFilters(List<string> parameterFilter);

        /// <summary>
        /// Sets the time between two readings.
        /// </summary>
        IParameterMonitoringAdapterBuilder WithInterval(uint monitoringInterval);

        /// <summary>
        /// Sets the source that stops the monitoring.
        /// </summary>
        IParameterMonitoringAdapterBuilder WithStopObservable(CancellationTokenSource stopObservable);

        /// <summary>
        /// Takes the parameters to monitor from the parameter reader results.
        /// </summary>
        IParameterMonitoringAdapterBuilder WithParameterReaderAPCISubscription(Subject<IParameterResults> apciSubject);
    }
}
