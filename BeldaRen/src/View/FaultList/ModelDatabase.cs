using System;
using System.Linq;
using System.Threading.Tasks;
using BeldaRen.ViewModels;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace BeldaRen.View.FaultList
{
    /// <summary>
    /// Values of the current connection that the model look-up keys on.
    /// </summary>
    public static class AppDeclarations
    {
        public static string VCIdeviceSerialNumber;
        public static string Model;
    }

    /// <summary>
    /// How the app is connected to the vehicle interface.
    /// </summary>
    public static class Constant
    {
        public static bool isConnectedWithVCI;
        public static bool isConnectSkipped;
    }

    /// <summary>
    /// Time and VIN values for the model look-up.
    /// </summary>
    public static class networkcall
    {
        public static Task<string> getdatetime()
        {
            return Task.FromResult(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public static string GetVINLog()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Looks up model records in the stored model list (Preferences "ModelList").
    /// </summary>
    public class DataBaseConnect
    {
        /// <summary>
        /// The record of the given dongle, time stamp and VIN; null when there is none.
        /// </summary>
        public Task<AllModelResult> GetModelDatabaseValue(string vci, string createdTimestamp, string vin)
        {
            var models = JsonConvert.DeserializeObject<AllModelsRoot>(Preferences.Get("ModelList", ""));
            return Task.FromResult(models?.results?.FirstOrDefault(x => x.vci == vci && x.created_timestamp == createdTimestamp && x.vin == vin));
        }
    }
}
