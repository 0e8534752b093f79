/*
 * Sends a text body to a device as an HTTP POST to the root path of its IP address and returns the
 * response body, blocking until the reply arrives.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Unlock
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using Interfaces.UnlockMechanism;

    public class Vocom2DeviceWrapper : IDeviceRequest
    {
        private readonly string ipAddress;

        static Vocom2DeviceWrapper()
        {
            // This process-wide ServicePointManager setting is applied once, before any request,
            // so POSTs go out without first waiting for a 100-Continue reply.
            ServicePointManager.Expect100Continue = false;
        }

        public Vocom2DeviceWrapper(string ipAddress)
        {
            this.ipAddress = ipAddress;
        }

        public string SendRequest(string body)
        {
            return PostAsByte(body);
        }
        private string PostAsByte(string operation)
        {
            const string mediaType = "text/html";
            // ipAddress is inserted as is, so it may also carry a port, as in host:port.
            var uri = new Uri("http://" + ipAddress + "/");
            using (var client = new HttpClient())
            {
                var postContent = new StringContent(operation, Encoding.ASCII, mediaType);
                // Result blocks the calling thread until the request completes, and failures come
                // out wrapped in AggregateException.
                var response = client.PostAsync(uri, postContent).Result;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return response.Content.ReadAsStringAsync().Result;
                }

                // Any status other than 200 OK throws, with the whole response description as the
                // message.
                throw new HttpRequestException(response.ToString());
            }
        }
    }
}
