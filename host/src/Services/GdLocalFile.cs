// Stands in for the Android head project's IGdLocalFile service.
using System.Threading.Tasks;
using BeldaRen.Interfaces;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// Files in the app's data folder: the guided-diagnostics data in GdData.json, and each other
    /// file under its own name.
    /// </summary>
    public class GdLocalFile : IGdLocalFile
    {
        const string GdDataFile = "GdData.json";

        public Task<string> GetGdData()
        {
            return Task.FromResult(AppDataFolder.Read(GdDataFile));
        }

        public Task SaveGdData(string data)
        {
            AppDataFolder.Write(GdDataFile, data);
            return Task.CompletedTask;
        }

        public Task<string> GetData(string key)
        {
            return Task.FromResult(AppDataFolder.Read(key));
        }

        public Task SaveData(string key, string data)
        {
            AppDataFolder.Write(key, data);
            return Task.CompletedTask;
        }

        public Task<string> GetLogsData(string fileName)
        {
            return Task.FromResult(AppDataFolder.Read(fileName));
        }
    }
}
