/*
 * Wraps one of two outcomes: an operation definition with its product id, or the exception raised
 * instead, and each constructor fills only its own properties.
 */
using System;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions
{
    public class CachedOperationDefinition
    {
        public OperationDefinition OperationDefinition { get; set; }

        public ProductId ProductIdentifier { get; set; }

        public Exception Error { get; set; }

        public CachedOperationDefinition(OperationDefinition operationDefinition, ProductId productId)
        {
            OperationDefinition = operationDefinition;
            ProductIdentifier = productId;
        }

        /// <summary>
        /// This form leaves OperationDefinition and ProductIdentifier at their defaults, so Error
        /// is the property that tells the two forms apart.
        /// </summary>
        public CachedOperationDefinition(Exception error)
        {
            Error = error;
        }
    }
}
