using Newtonsoft.Json.Linq;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace BeldaRen.Services.AutoSysAPCI
{
    /// <summary>
    /// Turns the messages of a running test into the models its pages show.
    /// </summary>
    public static class Router
    {
        /// <summary>
        /// The model of one monitoring message of a product of the given category: each monitored
        /// value fills the member of <typeparamref name="T"/> named by its parameter code.
        /// </summary>
        public static T GetMonitoringValueModel<T>(string productCategoryId, ParameterMonitoringResponse message)
        {
            var values = new JObject();
            foreach (var monitoringValue in message.MonitoringValues)
            {
                values[monitoringValue.Key.ParameterCode] = monitoringValue.Value.Value.ToJsonObject();
            }
            return values.ToObject<T>();
        }
    }
}
