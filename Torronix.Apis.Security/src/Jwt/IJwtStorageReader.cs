using System.Threading.Tasks;

namespace Torronix.Apis.Security.Jwt
{
    public interface IJwtStorageReader
    {
        /// <summary>
        ///     Fetches stored token.
        /// </summary>
        /// <returns></returns>
        Task<string> GetStoredToken();
    }
}
