using System.Threading.Tasks;

namespace BeldaRen.Interfaces
{
    /// <summary>
    /// Reference data downloaded at login (vehicle parameters, battery-analyser preconditions),
    /// kept under a key for offline use.
    /// </summary>
    public interface ISaveLocalData
    {
        string GetData(string key);
        Task SaveData(string key, string data);
    }
}
