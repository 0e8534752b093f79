/*
 * Keeps the access and refresh tokens in two instance fields, so they last only as long as this
 * object. Reads return completed tasks holding the current value, which is null before any store
 * or after a removal. Writes run on the thread pool, so await them before reading.
 */
using System.Threading.Tasks;

namespace Torronix.Apis.Security.Jwt
{
    public class InMemoryJwtStorage : IJwtStorage
    {
        private string accessToken;
        private string refreshToken;
        public Task<string> GetStoredToken()
        {
            return Task.FromResult(accessToken);
        }

        public Task StoreToken(string jwt)
        {
            return Task.Run(() => accessToken = jwt);
        }

        public Task RemoveStoredToken()
        {
            return Task.Run(() => accessToken = null);
        }

        public Task StoreRefreshToken(string refreshToken)
        {
            return Task.Run(() => this.refreshToken = refreshToken);
        }

        public Task RemoveStoredRefreshToken()
        {
            return Task.Run(() => refreshToken = null);
        }

        public Task<string> GetStoredRefreshToken()
        {
            return Task.FromResult(refreshToken);
        }
    }
}
