/*
 * Creates IProductProgramming instances from a ProgrammingStateContext, either for a new operation
 * definition or for an operation restored through the persistent cache. In both paths the
 * context's operation definitions pick the concrete implementation through GetProductProgramming,
 * so the factory never names a concrete class. It can also list cached operations by reading every
 * cache entry whose key carries the cache prefix and passing the results to a state-cache parser.
 * Each public method has an internal overload that takes an extra identifier or an already built
 * context.
 */
using System;
using System.Collections.Generic;
using Torronix.Apis.ClientServices;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Fido;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.StateDataParsers;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming
{
    /// <summary>
    /// Implements an interface for a factory responsible for IProductProgramming creation
    /// </summary>
    public class ProductProgrammingFactory : IProductProgrammingFactory
    {
        /// <summary>
        /// A new PersistentCache over the given repository reads all prefixed entries. An entry
        /// that fails to deserialize comes back as an object holding only errorMessage, and the
        /// parser receives it like any other entry.
        /// </summary>
        public List<CachedOperationDefinition> GetCachedOperationDefinitions(IFileRepository fileRepository, ILog logger)
        {
            StateCacheJsonDeserializer parser = new StateCacheJsonDeserializer();
            var cachedStates = new PersistentCache(fileRepository, logger).ListDynamicProgramming();
            return parser.ListCachedOperationDefinitions(cachedStates);
        }

        public IProductProgramming GetCachedProgramming(IActivityScheduler scheduler, string partnerId, Guid operationId,
                               ILog log, IProductServices productServices, IFileDownloader fileDownloader, IFileRepository repository, Product product)
        {
            // Forwards to the internal overload with a default-constructed Guid as the id
            // argument.
            return GetCachedProgramming(scheduler, partnerId, operationId, log, productServices, fileDownloader, repository, product, new Guid());
        }

        internal IProductProgramming GetCachedProgramming(IActivityScheduler scheduler, string partnerId, Guid operationId,
                               ILog log, IProductServices productServices, IFileDownloader fileDownloader, IFileRepository repository, Product product, Guid id)
        {
            var persistentCache = new PersistentCache(repository, log);
            // No operation definition is passed here, unlike in CreateProductProgramming; the
            // context instead receives the persistent cache, the id and the operationId.
            var programmingContext = new ProgrammingStateContext(log, scheduler, partnerId, productServices,
                fileDownloader, repository, product, null, persistentCache, id, operationId);

            // The operation definitions held in the context's state data decide which
            // IProductProgramming is returned.
            return programmingContext.StateData.OperationDefinitions.GetProductProgramming(log, programmingContext);
        }


        /// <summary>
        /// Gets an instance of IProductProgramming
        /// </summary>
        /// <param name="scheduler"> the scheduler </param>
        /// <param name="partnerId"> identifier of user </param>
        /// <param name="operation"> object containing all needed operation data </param>
        /// <param name="productServices"> service object to call APIs related to productProgramming</param>
        /// <param name="fileDownloader">File downloader</param>
        /// <param name="repository">File repository</param>
        /// <param name="log"> the logger </param>
        /// <param name="product"> product</param>
        /// <returns>An instance of the product programming interface</returns>
        public IProductProgramming CreateProductProgramming(IActivityScheduler scheduler, string partnerId,
            OperationDefinition operation, ILog log, IProductServices productServices, IFileDownloader fileDownloader,
            IFileRepository repository, Product product)
        {
            // For a new operation the definition is passed directly, and the cache, id and
            // operationId are all null.
            var programmingContext = new ProgrammingStateContext(log, scheduler, partnerId, productServices,
                fileDownloader, repository, product, operation, null, null, null);
            return CreateProductProgramming(log, programmingContext);
        }

        /// <summary>
        /// Takes a ready context, so any ProgrammingStateContext can be turned into its programming
        /// object without the public parameter list.
        /// </summary>
        internal IProductProgramming CreateProductProgramming(ILog log, ProgrammingStateContext programmingContext)
        {
            return programmingContext.StateData.OperationDefinitions.GetProductProgramming(log, programmingContext);
        }
    }
}
