using System.Collections.Generic;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductHistory.Requests;

namespace Torronix.Apis.ProductHistory
{
    /// <summary>
    /// Every logging call takes the session id returned by Initialize together with the same
    /// product, so the service can link each entry to one diagnostic session.
    /// </summary>
    public interface IProductHistoryClient
    {
        /// <summary>Initialize product history tracking</summary>
        /// <remarks>Product history initialization is required at the beginning of a diagnostic session.</remarks>
        /// <param name="product">Data required by reprogramming services to identify the vehicle</param>
        /// <returns>A task object with the session id needed for other product history services</returns>
        Task<string> Initialize(Product product);

        /// <summary>Complete product history tracking</summary>
        /// <remarks>Product history initialization and completion is optional.</remarks>
        /// <param name="sessionId">Session id previously retrieve from Initialize service</param>
        /// <param name="product">Data required by reprogramming services to identify the vehicle</param>
        Task Finalize(string sessionId, Product product);
        
        /// <summary>Save product history parameter programming operation</summary>
        /// <param name="parameterProgramming">Parameter programming operations details</param>
        /// <param name="sessionId">Session id previously retrieve from Initialize service</param>
        /// <param name="product">Data required by reprogramming services to identify the vehicle</param>
        /// <returns>A task object</returns>
        Task ParameterProgramming(ParameterProgramming parameterProgramming, string sessionId, Product product);
        
        /// <summary>Save product history software download operation</summary>
        /// <param name="softwareDownload">Software download operation details</param>
        /// <param name="sessionId">Session id previously retrieve from Initialize service</param>
        /// <param name="product">Data required by reprogramming services to identify the vehicle</param>
        /// <returns>A task object</returns>
        Task SoftwareDownload(SoftwareDownload softwareDownload, string sessionId, Product product);

        /// <summary>Save product history routine execution operation</summary>
        /// <param name="routineExecution">Routine execution details</param>
        /// <param name="sessionId">Session id previously retrieve from Initialize service</param>
        /// <param name="product">Data required by reprogramming services to identify the vehicle</param>
        /// <returns>A task object</returns>
        Task Routine(RoutineExecution routineExecution, string sessionId, Product product);

        /// <summary>Save product history fault clear operation</summary>
        /// <param name="sessionId">Session id previously retrieve from Initialize service</param>
        /// <param name="product">Data required by reprogramming services to identify the vehicle</param>
        /// <param name="nodeIds">Collection of node ids that had their faults cleared. Use the fault property NodeId of the faults that were cleared</param>
        /// <returns>A task object</returns>
        Task FaultsClear(string sessionId, Product product, List<NodeId> nodeIds);

        /// <summary>Save product history fault message and read out</summary>
        /// <param name="faults">Fault list read out</param>
        /// <param name="sessionId">Session id previously retrieve from Initialize service</param>
        /// <param name="product">Data required by reprogramming services to identify the vehicle</param>
        /// <returns>A task object</returns>
        Task FaultsReadout(List<Fault> faults, string sessionId, Product product);
    }
}
