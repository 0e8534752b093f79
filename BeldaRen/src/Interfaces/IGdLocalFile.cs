using System.Threading.Tasks;

namespace BeldaRen.Interfaces
{
    /// <summary>
    /// Files in the app's data folder: the guided-diagnostics data, and files named by the key
    /// (local records such as "LocalDtcRead", and the day's log text files read by GetLogsData).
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
