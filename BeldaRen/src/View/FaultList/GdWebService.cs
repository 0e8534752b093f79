using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BeldaRen.Model.ServerModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BeldaRen.Services
{
    /// <summary>
    /// Posts JSON to the guided-diagnostics proxy.
    /// </summary>
    public class HttpClientGd
    {
        /// <summary>
        /// Posts the JSON text to the address and returns the answer's text.
        /// </summary>
        public async Task<string> QueryPostNormal(string json, string url)
        {
            using (var client = new HttpClient())
            {
                var response = await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
                return await response.Content.ReadAsStringAsync();
            }
        }
    }

    /// <summary>
    /// Guided-diagnostics look-ups of the fault list.
    /// </summary>
    public static class WebService
    {
        /// <summary>
        /// Finds the guidance of a fault code in the stored GD data, which holds one object per
        /// "model_NA_NA_ECU" key (litData) with one GdMainModel per fault code; null when there is
        /// none.
        /// </summary>
        public static Task<GdMainModel> GetGdauthor(string token, string failureCode, string litData, string gdData, object productModel)
        {
            var gd = JObject.Parse(gdData);
            return Task.FromResult(gd[litData]?[failureCode]?.ToObject<GdMainModel>());
        }

        /// <summary>
        /// Asks the GD proxy (BELDAREN_GDPROXY_URL) for the P-code of a control unit and returns
        /// the answer's text.
        /// </summary>
        public static Task<string> GetPcode(string accountId, string serialNumber, string hardwareKey, string partNumber)
        {
            var json = JsonConvert.SerializeObject(new { accountId, serialNumber, hardwareKey, partNumber });
            return new HttpClientGd().QueryPostNormal(json, (Environment.GetEnvironmentVariable("BELDAREN_GDPROXY_URL") ?? "https://gdproxy.example/gd-proxy-api/v1/") + "GetPcode");
        }
    }

    /// <summary>
    /// Data service of the guided-diagnostics P-code check (GetPCode creates one).
    /// </summary>
    public class DemoDataService
    {
    }
}
