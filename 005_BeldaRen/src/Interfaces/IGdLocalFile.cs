using System.Threading.Tasks;

namespace BeldaRen.Interfaces
{
    /// <summary>
    /// Files in the app's data folder: the guided-diagnostics data, named local records and the
    /// log files.
    /// </summary>
    public interface IGdLocalFile
    {
        Task<string> GetGdData();
        Task SaveGdData(string data);
        Task<string> GetData(string key);
        Task SaveData(string key, string data);
        Task<string> GetLogsData(string fileName);
    }
}
