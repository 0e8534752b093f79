/*
 * Wraps an asynchronous adapter so that callers receive authentication responses synchronously.
 */
using System.Threading.Tasks;

namespace Torronix.ApciPlus.AuthService
{
    public class AuthService : IAuthService
    {
        private IAuthServiceAdapter adapter;

        public AuthService(IAuthServiceAdapter adapter)
        {
            this.adapter = adapter;
        }

        public AuthRespMsg Request(AuthReqMsg1 req)
        {
            AuthRespMsg result = null;
            // Blocks the caller until the adapter's task finishes; failures surface as
            // AggregateException.
            Task.Run(() => { result = this.adapter.Request(req).Result; }).Wait();
            return result;
        }
    }
}
