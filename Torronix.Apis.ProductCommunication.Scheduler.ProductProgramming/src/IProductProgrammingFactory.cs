using System;
using Torronix.Apis.ClientServices;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Fido;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming
{
    /// <summary>
    /// Interface for a factory responsible for IProductProgramming creation
    /// </summary>
    public interface IProductProgrammingFactory
    {
        /// <summary>
        /// Gets an instance of IProductProgramming for a new operation.
        /// </summary>
        IProductProgramming CreateProductProgramming(IActivityScheduler scheduler, string partnerId,
            OperationDefinition operation, ILog log, IProductServices productServices, IFileDownloader fileDownloader,
            IFileRepository repository, Product product);

        /// <summary>
        /// Gets an instance of IProductProgramming that resumes the cached operation with the given id.
        /// </summary>
        IProductProgramming GetCachedProgramming(IActivityScheduler scheduler, string partnerId, Guid operationId,
            ILog log, IProductServices productServices, IFileDownloader fileDownloader, IFileRepository repository, Product product);
    }
}
