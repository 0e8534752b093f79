// Stands in for the Android head project's ISaveLocalData service.
using System.Threading.Tasks;
using BeldaRen.Interfaces;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// Reference data kept as one file per key in the app's data folder.
    /// </summary>
    public class SaveLocalData : ISaveLocalData
    {
        public string GetData(string key)
        {
            return AppDataFolder.Read(key);
        }

        public Task SaveData(string key, string data)
        {
            AppDataFolder.Write(key, data);
            return Task.CompletedTask;
        }
    }
}
