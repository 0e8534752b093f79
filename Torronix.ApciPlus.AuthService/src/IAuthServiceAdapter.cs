/*
 * Asynchronous counterpart of IAuthService, returning the response as a task.
 */
using System.Threading.Tasks;

namespace Torronix.ApciPlus.AuthService
{
    public interface IAuthServiceAdapter
    {
        Task<AuthRespMsg> Request(AuthReqMsg1 request);
    }
}
