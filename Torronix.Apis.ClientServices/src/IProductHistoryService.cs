/*
 * Declares the product history operations: opening and closing a session for a product, and
 * reporting parameter programming, software downloads, routine executions, fault clears and fault
 * readouts.
 */
using System.Threading.Tasks;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductHistory.Requests;

namespace Torronix.Apis.ClientServices
{
    public interface IProductHistoryService
    {
        /// <summary>
        /// This is the only member that returns a value; every other member takes a sessionId
        /// string alongside the product.
        /// </summary>
        Task<string> Initialize(Product product);
        Task Finalize(string sessionId, Product product);
        Task ParameterProgramming(ParameterProgramming parameterProgramming, string sessionId, Product product);
        Task SoftwareDownload(SoftwareDownload softwareDownload, string sessionId, Product product);
        Task Routine(RoutineExecution routineExecution, string sessionId, Product product);
        Task FaultsClear(System.Collections.Generic.List<NodeId> nodeIds, string sessionId, Product product);
        Task FaultsReadout(System.Collections.Generic.List<Fault> faults, string sessionId, Product product);
    }
}
