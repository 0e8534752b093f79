/*
 * Builder of the adapter that programs the software of one node.
 */
using System.Collections.Generic;
using System.IO;
using System.Reactive.Subjects;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    internal interface IEswProgrammerAdapterBuilder : IAdapterBuilderBase
    {
        /// <summary>
        /// Sets the node to program.
        /// </summary>
        IEswProgrammerAdapterBuilder WithNode(Node node);

        /// <summary>
        /// Sets the streams of the software files, by reference.
        /// </summary>
        IEswProgrammerAdapterBuilder AddStreamReferences(Dictionary<string, Stream> contentReferences);

        /// <summary>
        /// Sets the parameters carried over the programming.
        /// </summary>
        IEswProgrammerAdapterBuilder AddTransferableParameters(IEnumerable<Parameter> transferableParameters);

        /// <summary>
        /// Forces programming at low speed.
        /// </summary>
        IEswProgrammerAdapterBuilder SetShouldOverrideToLowSpeedProgramming(bool shouldOverrideToLowSpeedProgramming);

        /// <summary>
        /// Takes the values of the transferable parameters from the parameter reader results.
        /// </summary>
        IEswProgrammerAdapterBuilder WithParameterReaderAPCISubscription(Subject<IParameterResults> apciSubject);

        /// <summary>
        /// Sets the gate that stops the programming when an earlier step failed.
        /// </summary>
        IEswProgrammerAdapterBuilder WithErrorGate(IErrorGate errorGate);

        /// <summary>
        /// Sets the programming specification.
        /// </summary>
        IEswProgrammerAdapterBuilder WithProgrammingSpecificationXml(string programmingSpecificationXml);
    }
}
