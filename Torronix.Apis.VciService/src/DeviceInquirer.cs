/*
 * Asks a device for its status by posting the plain-text operation GetStatusEx through the
 * injected IHttpClient, blocking until the reply arrives, then turns an accepted reply body into a
 * VciDevice.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Torronix.Apis.VciService.Exceptions;
using Torronix.Apis.VciService.Interfaces;
using Torronix.Apis.VciService.Model;
using Torronix.Apis.VciService.Util;

namespace Torronix.Apis.VciService
{
    public class DeviceInquirer : IDeviceInquirer
    {
        private readonly IHttpClient httpClient;

        public DeviceInquirer(IHttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public VciDevice Inquire(string ipAddress)
        {
            // Waits synchronously; a non-OK status makes GetRawBody throw HttpRequestException
            // carrying the response text.
            HttpResponseMessage response = Task.Run(() => httpClient.PostAsync(ipAddress, "GetStatusEx")).Result;
            string body = GetRawBody(response);

            // A body not starting with 202, including an empty one, counts as no data.
            if (!body.StartsWith("202"))
            {
                throw new DeviceInquirerException("No data available");
            }

            return Deserializer.FromStringDataToDevice(body);
        }

        private string GetRawBody(HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Content.ReadAsStringAsync().Result;
            }

            throw new HttpRequestException(response.ToString());
        }
    }
}
