// Stands in for the Android head project's ILocalData service.
using System.Threading.Tasks;
using BeldaRen.Interfaces;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// Offline data kept as one file per key in the app's data folder.
    /// </summary>
    public class LocalData : ILocalData
    {
        public Task<string> GetLocalData(string key)
        {
            return Task.FromResult(AppDataFolder.Read(key));
        }

        public Task SaveLocalData(string key, string data)
        {
            AppDataFolder.Write(key, data);
            return Task.CompletedTask;
        }
    }
}
