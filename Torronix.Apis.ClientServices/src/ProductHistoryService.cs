/*
 * Wraps each product history client call with start and finish trace lines and turns any failure
 * into a ClientServicesException. Every method has the same shape. It logs the LR_EXT_PHS_START
 * rule with the method name and its arguments, then awaits the matching IProductHistoryClient
 * method. A finally block then logs LR_EXT_PHS_FINISH, so the pair is written on both success and
 * failure. Arguments and results pass through unchanged, except that FaultsClear reorders its
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductHistory;
using Torronix.Apis.ProductHistory.Requests;

namespace Torronix.Apis.ClientServices
{
    /// <summary>
    /// Internal, so code outside the assembly reaches it through the IProductHistoryService
    /// returned by ProductServicesFactory.CreateProductHistoryService.
    /// </summary>
    internal class ProductHistoryService : IProductHistoryService
    {
        private readonly IProductHistoryClient productHistoryClient;
        private readonly ILog logger;

        /// <summary>
        /// A null for either argument throws ArgumentNullException, so the methods below use both
        /// fields without further checks.
        /// </summary>
        internal ProductHistoryService(IProductHistoryClient productHistoryClient, ILog logger)
        {
            this.productHistoryClient = productHistoryClient ?? throw new ArgumentNullException(nameof(productHistoryClient));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<string> Initialize(Product product)
        {
            try
            {
                // The product is formatted by string interpolation, so its ToString output decides
                // what appears in the trace.
                logger.Trace($"[{LoggingRules.LR_EXT_PHS_START}] ProductHistoryService.Initialize for product {product}");
                return await productHistoryClient.Initialize(product);
            }
            catch(Exception ex)
            {
                // Every exception type is caught here, not only client-specific ones. The full
                // exception text is logged before wrapping, and callers receive a
                // ClientServicesException with the original as InnerException instead of the
                // client's own exception.
                logger.Error(ex.ToString());
                throw new ClientServicesException("Unable to initialize product history session.", ex);
            }
            finally
            {
                // This runs after the value is returned or the wrapped exception is thrown, so a
                // failed call still gets its finish line.
                logger.Trace($"[{LoggingRules.LR_EXT_PHS_FINISH}] ProductHistoryService.Initialize");
            }
        }

        public async Task Finalize(string sessionId, Product product)
        {
            try
            {
                // Methods that take a session id add it to the start line; the finish lines carry
                // only the method name.
                logger.Trace($"[{LoggingRules.LR_EXT_PHS_START}] ProductHistoryService.Finalize for product {product}, sessionId {sessionId}");
                await productHistoryClient.Finalize(sessionId, product);
            }
            catch(Exception ex)
            {
                logger.Error(ex.ToString());
                throw new ClientServicesException("Unable to finalize product history session.", ex);
            }
            finally
            {
                logger.Trace($"[{LoggingRules.LR_EXT_PHS_FINISH}] ProductHistoryService.Finalize");
            }
        }

        public async Task ParameterProgramming(ParameterProgramming parameterProgramming, string sessionId, Product product)
        {
            try
            {
                logger.Trace($"[{LoggingRules.LR_EXT_PHS_START}] ProductHistoryService.ParameterProgramming for product {product}, sessionId {sessionId}");
                await productHistoryClient.ParameterProgramming(parameterProgramming, sessionId, product);
            }
            catch(Exception ex)
            {
                logger.Error(ex.ToString());
                throw new ClientServicesException("Unable to report parameter programming.", ex);
            }
            finally
            {
                logger.Trace($"[{LoggingRules.LR_EXT_PHS_FINISH}] ProductHistoryService.ParameterProgramming");
            }
        }

        public async Task SoftwareDownload(SoftwareDownload softwareDownload, string sessionId, Product product)
        {
            try
            {
                logger.Trace($"[{LoggingRules.LR_EXT_PHS_START}] ProductHistoryService.SoftwareDownload for product {product}, sessionId {sessionId}");
                await productHistoryClient.SoftwareDownload(softwareDownload, sessionId, product);
            }
            catch(Exception ex)
            {
                logger.Error(ex.ToString());
                throw new ClientServicesException("Unable to report SWDL.", ex);
            }
            finally
            {
                logger.Trace($"[{LoggingRules.LR_EXT_PHS_FINISH}] ProductHistoryService.SoftwareDownload");
            }
        }

        public async Task Routine(RoutineExecution routineExecution, string sessionId, Product product)
        {
            try
            {
                logger.Trace($"[{LoggingRules.LR_EXT_PHS_START}] ProductHistoryService.Routine for product {product}, sessionId {sessionId}");
                await productHistoryClient.Routine(routineExecution, sessionId, product);
            }
            catch(Exception ex)
            {
                logger.Error(ex.ToString());
                throw new ClientServicesException("Unable to report Routine.", ex);
            }
            finally
            {
                logger.Trace($"[{LoggingRules.LR_EXT_PHS_FINISH}] ProductHistoryService.Routine");
            }
        }

        public async Task FaultsReadout(List<Fault> faults, string sessionId, Product product)
        {
            try
            {
                logger.Trace($"[{LoggingRules.LR_EXT_PHS_START}] ProductHistoryService.FaultsReadout for product {product}, sessionId {sessionId}");
                await productHistoryClient.FaultsReadout(faults, sessionId, product);
            }
            catch(Exception ex)
            {
                logger.Error(ex.ToString());
                throw new ClientServicesException("Unable to report faults readout", ex);
            }
            finally
            {
                logger.Trace($"[{LoggingRules.LR_EXT_PHS_FINISH}] ProductHistoryService.FaultsReadout");
            }
        }

        public async Task FaultsClear(List<NodeId> nodeIds, string sessionId, Product product)
        {
            try
            {
                logger.Trace($"[{LoggingRules.LR_EXT_PHS_START}] ProductHistoryService.FaultsClear for product {product}, sessionId {sessionId}");
                // The client takes sessionId and product before the node ids, unlike this method's
                // own parameter order, so the arguments are reordered here.
                await productHistoryClient.FaultsClear(sessionId, product, nodeIds);
            }
            catch(Exception ex)
            {
                logger.Error(ex.ToString());
                throw new ClientServicesException("Unable to report faults clear.", ex);
            }
            finally
            {
                logger.Trace($"[{LoggingRules.LR_EXT_PHS_FINISH}] ProductHistoryService.FaultsClear");
            }
        }
    }
}
