/*
 * Contract for sending one request and asynchronously receiving its response.
 */
using System.Threading.Tasks;

namespace Torronix.ApciPlus.ApciOnlineStorage
{
    public interface IClientAdapter
    {
        Task<IResponse> SendAndRetrieve(IRequest request);
    }
}
