/*
 * Describes an accessory-kit installation with its kit number, reporting itself as an
 * install-to-kit operation named AccessoryKit. The kit number is passed on as an operation
 * parameter, and the programming run is built from the state context the caller supplies.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions
{
    using Nams.OrderSoftware;
    using Logging;
    using System;
    using System.Collections.Generic;
    using ProgrammingStates.FlowFactories;
    using ProgrammingStates;

    public class KitOperationDefinition : OperationDefinition
    {
        public string KitNumber { get; set; }
        
        internal override OperationType OperationType => OperationType.InstallToKit;

        internal override OperationName OperationName => OperationName.AccessoryKit;


        /// <summary>
        /// This constructor will be used by Fido when deserializing objects.
        /// </summary>
        public KitOperationDefinition(string kitNumber) : this(kitNumber, null) { }


        internal KitOperationDefinition(string kitNumber, IStateFactory stateFactory) : base(stateFactory)
        {
            // Rejects a null kit number at construction; an empty string is still accepted.
            KitNumber = kitNumber ?? throw new ArgumentNullException(nameof(kitNumber));
        }


        internal override Dictionary<string, string> GetOperationParams()
        {
            // The returned map has exactly one entry: the kit number, stored under the key
            // "KitNo".
            return new Dictionary<string, string> { { "KitNo", KitNumber } };
        }


        internal override IProductProgramming GetProductProgramming(ILog log, ProgrammingStateContext programContext)
        {
            return new ProductProgramming(programContext, log, null);
        }
    }
}
