/*
 * Wraps HTTP PUT and POST calls that each return a task of HttpResponseMessage. PUT takes a
 * string, stream or HttpContent body, and one POST overload takes an address string instead of a
 * Uri.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Torronix.Apis.VciService.Interfaces
{
    public interface IHttpClient
    {
        Task<HttpResponseMessage> PutAsync(System.Uri uri, string content);
        Task<HttpResponseMessage> PutAsync(System.Uri uri, Stream content);
        Task<HttpResponseMessage> PutAsync(System.Uri uri, HttpContent content);
        Task<HttpResponseMessage> PostAsync(System.Uri uri, string content);
        Task<HttpResponseMessage> PostAsync(string ip, string content);
    }
}
