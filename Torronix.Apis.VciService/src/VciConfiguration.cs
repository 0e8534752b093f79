/*
 * Renames a device by writing a config file to it and making it apply that file. SetConfiguration
 * hex-encodes the name, then ApplyChanges sends three requests in fixed order: PUT the file under
 * a random name, POST SetConfiguration naming that file, then POST Reboot. Any unexpected status
 * or exception is logged and rethrown, so true means all three succeeded.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Torronix.Apis.Logging;
using Torronix.Apis.VciService.Exceptions;
using Torronix.Apis.VciService.Interfaces;

namespace Torronix.Apis.VciService
{
    public class VciConfiguration : IVciConfiguration
    {
        private readonly ILog log;
        private readonly IHttpClient httpClient;
        private const string Protocol = "http://";

        public VciConfiguration(ILog log, IHttpClient httpClient)
        {
            this.log = log ?? throw new ArgumentNullException("log");
            this.httpClient = httpClient ?? throw new ArgumentNullException("httpClient");
        }

        public async Task<bool> SetConfiguration(string ip, string deviceName)
        {
            // E.g. "Ab" becomes 4162; a null name returns null and is rejected below, while an
            // empty name yields an empty string and is still sent.
            string newHexDeviceName = StringToHexString(deviceName);

            if (newHexDeviceName == null) {
                throw new InvalidDataException("deviceName");
            }

            return await ApplyChanges(ip, "DeviceName=" + newHexDeviceName);
        }

        private async Task<bool> ApplyChanges(string ip, string configFileContent)
        {
            // The same random name is used for the PUT and then named in the SetConfiguration
            // command, so both requests refer to one file.
            var fileName = Path.GetRandomFileName();
            var baseUri = new Uri(Protocol+ip);

            try
            {
                var response = await this.httpClient.PutAsync(
                    new Uri(baseUri, fileName),
                    configFileContent);

                // Only 201 Created counts as a saved file; any other code, including 200, stops
                // before the device is told to use it.
                if (response.StatusCode != HttpStatusCode.Created)
                {
                    this.log.Error("Fail to save config file. HttpStatusCode: " + response.StatusCode);
                    throw new VciCommunicationException("Fail to save config file. HttpStatusCode: " + response.StatusCode);
                }


                response = await this.httpClient.PostAsync(
                    baseUri,
                    "SetConfiguration " + fileName);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    this.log.Error("Fail to set configuration. HttpStatusCode: " + response.StatusCode);
                    throw new VciCommunicationException("Fail to set configuration. HttpStatusCode: " + response.StatusCode);
                }


                response = await this.httpClient.PostAsync(
                    baseUri,
                    "Reboot");

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    this.log.Error("Fail to reboot device. HttpStatusCode: " + response.StatusCode);
                    throw new VciCommunicationException("Fail to reboot device. HttpStatusCode: " + response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                // Failures thrown above are logged a second time here, then rethrown with their
                // stack intact.
                this.log.Error("Fail to update device name\n" + ex.Message);
                throw;
            }

            return true;
        }

        private static string StringToHexString(string text)
        {
            if (text == null)
            {
                return null;
            }

            byte[] txtAsBytes = Encoding.UTF8.GetBytes(text);
            if (txtAsBytes.Length == 0)
            {
                return string.Empty;
            }
            else
            {
                StringBuilder hexData = new StringBuilder();
                foreach (byte b in txtAsBytes)
                {
                    // Each byte becomes two lowercase hex digits, so a multi-byte UTF-8 character
                    // expands to several pairs.
                    hexData.Append(b.ToString("x2"));
                }

                return hexData.ToString();
            }
        }
    }
}
